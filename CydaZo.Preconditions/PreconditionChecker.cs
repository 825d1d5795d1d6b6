/*
 * Works out every reason a firmware update cannot start on the device that the command-line query
 * matches. It returns all of these reasons as a list of exit codes instead of stopping at the
 * first one. CheckFirmwareUpdatePreconditionsAsync looks up the device once and runs three checks
 * on it in a fixed order: whether the device is busy, whether the firmware zip's build vector
 * suits the device, and a protocol check chosen by the kind of device. Every code is appended to
 * one PreconditionStatusBuilder, so the result lists busy first, then build-vector codes, then
 * protocol codes.
 */
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using CydaZo.Matching;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CydaZo.Preconditions
{
    internal class PreconditionChecker : IPreconditionChecker
    {
        /// <summary>
        /// The matcher supplies the device under test, the factory builds USB or OTA protocol
        /// checkers, and the validator checks the zip against the device.
        /// </summary>
        private readonly ICommandLineQueryDeviceMatcher matcher;
        private readonly IProtocolPreconditionCheckerFactory protocolCheckerFactory;
        private readonly IBuildVectorValidator buildVectorValidator;

        public PreconditionChecker(
            ICommandLineQueryDeviceMatcher matcher,
            IProtocolPreconditionCheckerFactory protocolCheckerFactory,
            IBuildVectorValidator buildVectorValidator)
        {
            this.matcher = matcher;
            this.protocolCheckerFactory = protocolCheckerFactory;
            this.buildVectorValidator = buildVectorValidator;
        }

        public async Task<PreconditionStatus> CheckFirmwareUpdatePreconditionsAsync(
            FirmwareUpdateProtocolId? protocolId,
            string zipFilename,
            BuildVectorConfiguration configuration)
        {
            // Resolved once and passed to all three checks, so they all judge the same device.
            var matchingDevice = await matcher.GetMatchingDeviceAsync();
            var preconditionStatus = await GetGeneralPreconditionStatusAsync(matchingDevice);

            // Yields at most one code, because validation stops at its first exception. An empty
            // list means the build vector passed or was not checked.
            var buildVectorPreconditionStatus = await GetBuildVectorPreconditionsAsync(zipFilename, matchingDevice, configuration);
            foreach (var item in buildVectorPreconditionStatus)
            {
                preconditionStatus.Add(item);
            }

            // Only OtaNotSupportedException becomes a code here. Any other exception from creating
            // or running a protocol checker leaves this method, and no status is returned.
            try
            {
                var protocolStatus = await CheckProtocolPreconditionsAsync(matchingDevice, protocolId);
                preconditionStatus.Add(protocolStatus);
            }
            catch (OtaNotSupportedException)
            {
                preconditionStatus.Add(ExitCode.FailedToCreateOtaFwUpdaterConnectUsbCable);
            }

            return preconditionStatus.Build();
        }

        /// <summary>
        /// Starts the builder that the caller keeps appending to. A busy device adds DeviceBusy,
        /// but the later checks still run.
        /// </summary>
        private static async Task<PreconditionStatusBuilder> GetGeneralPreconditionStatusAsync(MatchingDevice matchingDevice)
        {
            var preconditionStatus = new PreconditionStatusBuilder();
            if (await matchingDevice.IsBusyAsync())
            {
                preconditionStatus.Add(ExitCode.DeviceBusy);
            }

            return preconditionStatus;
        }

        /// <summary>
        /// Turns validation exceptions into exit codes instead of letting them propagate. Known
        /// exception types get their own codes, and both region and tune-region misses give
        /// RegionNotFoundInBuildVector. A PreconditionNotSatisfiedException carries its missing
        /// precondition, which is mapped separately. Any other exception becomes
        /// PreconditionsNotSatisfied. Catch clauses are tried top to bottom, so the broad Exception
        /// clause has to stay last.
        /// </summary>
        private async Task<IReadOnlyList<ExitCode>> GetBuildVectorPreconditionsAsync(
            string zipFilename,
            MatchingDevice device,
            BuildVectorConfiguration configuration)
        {
            var preconditionStatus = new List<ExitCode>();

            try
            {
                // When the device yields no target device, validation is skipped and no code is
                // added.
                if (device.TryGetTargetDevice(out var targetDevice))
                {
                    await buildVectorValidator.ValidateBuildVectorFileAsync(zipFilename, targetDevice, configuration);
                }
            }
            catch (InvalidBuildVectorException)
            {
                preconditionStatus.Add(ExitCode.InvalidBuildVector);
            }
            catch (TargetMismatchException)
            {
                preconditionStatus.Add(ExitCode.FirmwareFileDoesNotMatchDevice);
            }
            catch (LanguageNotFoundInBuildVectorException)
            {
                preconditionStatus.Add(ExitCode.LanguageNotFoundInBuildVector);
            }
            catch (RegionNotFoundInBuildVectorException)
            {
                preconditionStatus.Add(ExitCode.RegionNotFoundInBuildVector);
            }
            catch (TuneRegionNotFoundInBuildVectorException)
            {
                preconditionStatus.Add(ExitCode.RegionNotFoundInBuildVector);
            }
            catch (DowngradeNotAllowedException)
            {
                preconditionStatus.Add(ExitCode.DowngradeNotAllowed);
            }
            catch (PreconditionNotSatisfiedException e)
            {
                preconditionStatus.Add(MissingPreconditionExitCodeMapping.GetExitCode(e.MissingPrecondition));
            }
            catch (Exception)
            {
                preconditionStatus.Add(ExitCode.PreconditionsNotSatisfied);
            }

            return preconditionStatus;
        }

        private async Task<ProtocolPreconditionStatus> CheckProtocolPreconditionsAsync(MatchingDevice device, FirmwareUpdateProtocolId? protocolId)
        {
            // Cases are tried in order and the first matching type wins. A device of any other
            // kind gets an Ok status, which adds no codes.
            switch (device)
            {
                case UsbMatchingDevice usbDevice:
                    return await GetUsbPreconditionsAsync(usbDevice, protocolId);
                case ChildMatchingDevice otaDevice:
                    return await GetOtaPreconditionsAsync(otaDevice, protocolId);
                case OtaMatchingDevice otaDevice:
                    return await GetDirectOtaPreconditionsAsync(otaDevice, protocolId);
                default:
                    return ProtocolPreconditionStatus.Ok();
            }
        }

        /// <summary>
        /// With an explicit protocol id the factory builds a checker for that protocol. Without
        /// one, the factory overload receives only the USB device.
        /// </summary>
        private async Task<ProtocolPreconditionStatus> GetUsbPreconditionsAsync(UsbMatchingDevice usbDevice, FirmwareUpdateProtocolId? protocolId)
        {
            IProtocolPreconditionChecker checker;
            if (protocolId.HasValue)
            {
                checker = await protocolCheckerFactory.CreateUsbPreconditionCheckerAsync(usbDevice.UsbDevice, protocolId.Value);
            }
            else
            {
                checker = await protocolCheckerFactory.CreateUsbPreconditionCheckerAsync(usbDevice.UsbDevice);
            }
            return await checker.CheckFirmwareUpdatePreconditionsAsync();
        }

        /// <summary>
        /// Builds the checker from the match's parent and child devices, using the same
        /// explicit-or-omitted protocol choice as the USB path.
        /// </summary>
        private async Task<ProtocolPreconditionStatus> GetOtaPreconditionsAsync(ChildMatchingDevice otaDevice, FirmwareUpdateProtocolId? protocolId)
        {
            IProtocolPreconditionChecker checker;
            if (protocolId.HasValue)
            {
                checker = await protocolCheckerFactory.CreateOtaPreconditionCheckerAsync(otaDevice.ParentDevice, otaDevice.ChildDevice, protocolId.Value);
            }
            else
            {
                checker = await protocolCheckerFactory.CreateOtaPreconditionCheckerAsync(otaDevice.ParentDevice, otaDevice.ChildDevice);
            }
            return await checker.CheckFirmwareUpdatePreconditionsAsync();
        }

        /// <summary>
        /// A direct OTA device always gets a protocol: the caller's id, or else the device's
        /// primary firmware update protocol. The inner await creates the checker and the outer
        /// await runs its check.
        /// </summary>
        private async Task<ProtocolPreconditionStatus> GetDirectOtaPreconditionsAsync(OtaMatchingDevice otaDevice, FirmwareUpdateProtocolId? protocolId)
        {
            return await (await protocolCheckerFactory.CreateOtaPreconditionCheckerAsync(otaDevice.OtaDevice, protocolId ?? otaDevice.PrimaryFirmwareUpdateProtocolId)).CheckFirmwareUpdatePreconditionsAsync();
        }
    }
}
