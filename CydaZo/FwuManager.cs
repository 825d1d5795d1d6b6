/*
 * Runs one firmware update for a matched device and returns its exit code. It first reads the
 * device's name, serial number and version, which is skipped for a device in recovery. It then
 * validates the firmware file's build vector, refuses Gaia on ARM, obtains an updater from the
 * factory, applies the command-line options to it and checks its preconditions. Next it gathers
 * post-update actions, logs the plan, and runs the chosen flow through FirmwareUpdateProcess.
 * Failures surface as exceptions, which ExitCodeExceptionMapping can turn into exit codes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CydaZo.Configuration;
using CydaZo.Devices;
using CydaZo.FirmwareUpdate;
using CydaZo.FirmwareUpdate.PostUpdateActions;
using CydaZo.Helpers;
using CydaZo.Logging;
using Microsoft.Extensions.Logging;

namespace CydaZo
{
	public sealed class FwuManager : IFirmwareUpdaterProcess
	{
        private readonly ILogger logger;
        private readonly FwuConfiguration fwuConfiguration;
        private readonly IEnvironmentInfo environmentInfo;
        private readonly IProgressMonitor progressMonitor;
        private readonly IFirmwareUpdaterFactoryWrapper firmwareUpdaterFactory;
        private readonly IPostUpdateActionFactory postUpdateActionFactory;
        private readonly IBuildVectorValidator buildVectorValidator;

        public FwuManager(
            ILogger logger,
            FwuConfiguration fwuConfiguration,
            IBuildVectorValidator buildVectorValidator,
            IEnvironmentInfo environmentInfo,
            IProgressMonitor progressMonitor,
            IFirmwareUpdaterFactoryWrapper firmwareUpdaterFactory,
            IPostUpdateActionFactory postUpdateActionFactory)
        {
            this.logger = logger;
            this.fwuConfiguration = fwuConfiguration;
            this.buildVectorValidator = buildVectorValidator;
            this.environmentInfo = environmentInfo;
            this.progressMonitor = progressMonitor;
            this.firmwareUpdaterFactory = firmwareUpdaterFactory;
            this.postUpdateActionFactory = postUpdateActionFactory;
        }

        public async Task<ExitCode> PerformUpgradeAsync(MatchingDevice device)
		{
            // A null device means nothing matched the identification options. The exception maps
            // to NoMatchingDeviceAttached.
            if (device is null) throw new NoMatchingDeviceException();

            // For a recoverable device this is null, and LogUpdateDetails uses that null to choose
            // the recovery wording.
            var deviceInfo = await GetDeviceDetails(device);
            var fwUpdater = await ValidatePreconditionsAndGetFirmwareUpdater(device);

            // The updater exists from this point on. The finally block disposes it even if
            // collecting post-update actions or the update itself throws.
            try
            {
                var postUpdateActions = await postUpdateActionFactory
                    .GetPostUpdateActions(device);

                LogUpdateDetails(deviceInfo, fwUpdater, postUpdateActions);
                return await PerformFirmwareUpdate(fwUpdater, postUpdateActions);
            }
            finally
            {
                fwUpdater?.Dispose();
            }
        }

        private void LogUpdateDetails(DeviceInfo device, IFirmwareUpdater fwUpdater, PostUpdateActionCollection postUpdateActions)
        {
            var fileVersion = fwUpdater.FirmwareFileVersion;
            // A null device means a recoverable device whose current version was never read, so
            // only the target version is logged.
            if (device is null)
                LogDebug($"Recovering device to version {fileVersion}");
            else
                LogDebug($"Going to update from {device.FirmwareVersion} to {fileVersion}");

            LogDebug($"FW file: {fwuConfiguration.FirmwareFile}");

            if (device != null)
            {
                LogDebug($"Device: {device.Name}");
                LogDebug($"Serial Number: {device.SerialNumber}");
            }

            LogDebug($"Selected Updater: {fwUpdater.GetType().Name}");
            // Joins the action names with commas. With no actions, the line ends after the colon.
            var postUpdateActionsDescription = string.Join(", ", postUpdateActions.Select(a => a.Name));
            LogDebug($"Applicable post update actions: {postUpdateActionsDescription}");
        }

        private static async Task<DeviceInfo> GetDeviceDetails(MatchingDevice device)
        {
            // A device found in recovery is not queried for its name or version.
            if (device is RecoverableMatchingDevice) return null;

            var name =  await device.GetNameAsync();
            var serialNumber = device.SerialNumber;
            var firmwareVersion = await device.GetFirmwareVersionAsync();

            return new DeviceInfo(name, serialNumber, firmwareVersion);
        }

        private sealed class DeviceInfo
        {
            public DeviceInfo(string name, SerialNumber serialNumber, FirmwareVersion firmwareVersion)
            {
                Name = name;
                SerialNumber = serialNumber;
                FirmwareVersion = firmwareVersion;
            }

            public string Name { get; }

            public SerialNumber SerialNumber { get; }

            public FirmwareVersion FirmwareVersion { get; }
        }

        private async Task<IFirmwareUpdater> ValidatePreconditionsAndGetFirmwareUpdater(MatchingDevice device)
		{
            await ValidateBuildVectorAgainstDevice(device);

            // Gaia as the primary protocol is refused on an ARM processor before any updater is
            // created. The resulting exception maps to FirmwareUpdateNotSupportedOnArmProcessor.
            if (device.PrimaryFirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Gaia && environmentInfo.IsArmProcessor)
				throw new FirmwareUpdateNotSupportedOnArmException();

			var result = await GetFirmwareUpdaterAsync(device);

            // SomeOrDefault yields null when the factory produced no updater. In that case the
            // first missing precondition from the factory result is carried by the exception, so
            // the exit code can reflect it.
            var fwUpdater = result.FirmwareUpdater.SomeOrDefault() ??
                            throw new PreconditionNotSatisfiedException(result.PreconditionStatus.MissingPreconditions.FirstOrDefault());

            // The updater is configured before its own precondition query runs.
            SetFirmwareConfiguration(fwUpdater);

			// This is a second check. Even after the factory succeeds, the updater can report a
			// non-Ok status, which then maps through MissingPreconditionExitCodeMapping.
			var preconditionStatusCode = await fwUpdater.GetPreconditionStatusAsync();
			if (preconditionStatusCode != PreconditionStatusCode.Ok)
				throw new PreconditionNotSatisfiedException(preconditionStatusCode);

			return fwUpdater;
		}

        private async Task ValidateBuildVectorAgainstDevice(MatchingDevice device)
        {
            // Validation only runs when the device exposes a target device. Otherwise it is
            // skipped without error.
            if (device.TryGetTargetDevice(out var targetDevice))
            {
                await buildVectorValidator.ValidateBuildVectorFileAsync(fwuConfiguration.FirmwareFile, targetDevice,
                    fwuConfiguration.FirmwareConfiguration.ToBuildVectorConfiguration());
            }
        }

        private async Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(MatchingDevice device)
        {
            // A null or empty protocol lets the factory choose the protocol. Otherwise the text
            // must parse as a FirmwareUpdateProtocolId, for example "Gaia".
            if (string.IsNullOrEmpty(fwuConfiguration.Protocol))
            {
                return await firmwareUpdaterFactory.GetFirmwareUpdaterAsync(device, fwuConfiguration.FirmwareFile);
            }

            if (Enum.TryParse(fwuConfiguration.Protocol, out FirmwareUpdateProtocolId protocolId))
            {
                return await firmwareUpdaterFactory.GetFirmwareUpdaterAsync(device, fwuConfiguration.FirmwareFile, protocolId);
            }

			throw new UnknownFirmwareUpdateProtocolException();
        }

        private void SetFirmwareConfiguration(IFirmwareUpdater fwUpdater)
        {
            // Without -alltargets this is true, so subtargets that are already up to date are
            // skipped.
            fwUpdater.SkipSubtargetUpdateIfUpToDate = fwuConfiguration.SkipSubtargets;
            fwUpdater.CreateLogFile = fwuConfiguration.LogSettings.CreateLogFile;
            SetFirmwareConfiguration(fwUpdater, fwuConfiguration.FirmwareConfiguration);
        }

        /// <summary>
        /// Comparisons such as Region &gt; 0 are false when the nullable value is null, so unset
        /// options also leave the updater defaults in place.
        /// </summary>
        private static void SetFirmwareConfiguration(IFirmwareUpdater fwUpdater, FirmwareConfiguration configuration)
        {
            // Values of zero or less fail these checks, so the updater default stays. For
            // example, Region 0 leaves LanguagePackRegion unset.
            if (configuration.Region > 0)
            {
                fwUpdater.LanguagePackRegion = new RegionId(configuration.Region);
            }

            if (configuration.LanguageCode > 0)
            {
                fwUpdater.LanguageCode = new LanguageId(configuration.LanguageCode);
            }

            if (configuration.TuneRegion > 0)
            {
                fwUpdater.TunePackRegion = new RegionId(configuration.TuneRegion);
            }
        }

        private async Task<ExitCode> PerformFirmwareUpdate(IFirmwareUpdater fwUpdater, PostUpdateActionCollection postUpdateActions)
        {
            // This conflict is detected only after a device and firmware have passed validation
            // and the updater has been configured.
            if (fwuConfiguration.TransferOnly && fwuConfiguration.DeferUpdate)
                throw new ConflictingArgumentsException(new List<string>{"-transferonly", "-deferupdate"});
            // EvaluateFlow gives TransferOnly priority, but the check above already guarantees
            // that at most one of the two flags is set.
            var flow = EvaluateFlow();
            // The timer measures the update flow and the post-update actions, not the earlier
            // validation.
            var totalUpdateTimer = Stopwatch.StartNew();
            var fwuResult = await StartFirmwareUpdate(fwUpdater, flow);
            logger.LogDebug($"Main firmware updated completed. Running post update actions.");
            // The returned exit code is the one the post-update actions produce from the update
            // result, not a code derived from fwuResult here.
            var postUpdateExitCode = await postUpdateActions.Run(fwuResult);
            LogDebug($"Update completed after: {totalUpdateTimer.Elapsed}");
            return postUpdateExitCode;
        }

        private UpdateFlow EvaluateFlow()
        {
            if (fwuConfiguration.TransferOnly) return UpdateFlow.TransferOnly;
            if (fwuConfiguration.DeferUpdate) return UpdateFlow.DeferUpdate;
            return UpdateFlow.StandardUpdate;
        }

        private async Task<FirmwareUpdateResult> StartFirmwareUpdate(IFirmwareUpdater fwUpdater, UpdateFlow flow)
        {
            // A new FirmwareUpdateProcess is created for each run and shares this manager's logger
            // and progress monitor.
            var fwUpdateProcess = new FirmwareUpdateProcess(logger, fwUpdater, progressMonitor);
            return await fwUpdateProcess.RunAsync(flow);
        }

        private void LogDebug(string message)
        {
            logger.LogDebug(message);
        }
    }
}
