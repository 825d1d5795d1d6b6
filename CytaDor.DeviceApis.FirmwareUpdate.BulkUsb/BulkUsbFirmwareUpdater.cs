/*
 * Drives a firmware update of one device over bulk USB. InitializeAsync must run first: it checks
 * the file, reads the device version, loads the build vector and serial number, and records a
 * precondition status. StartUpdateAsync and TransferFirmwareAsync then require status Ok, build
 * weighted progress stages, and start the stage sequence in the background, returning before it
 * ends. Completion or failure arrives only through ProgressChanged. The full flow transfers the
 * file, updates the system, reboots, merges libraries, optionally updates the subsystem and
 * reboots again, then compares the device version with the file's.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb
{
    public class BulkUsbFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable, IFirmwareTransferer
    {
        private readonly ILogger logger;
        private readonly BulkUsbConfiguration configuration;
        private IFwuGnpDevice targetDevice;
        private SerialNumber serialNumber;
        private string firmwareFile;
        private FirmwareBuildVector buildVector;
        private PreconditionStatusCode preconditionStatus;

        private PreconditionStatusCode PreconditionStatus => preconditionStatus;
        public event FirmwareUpdateProgressHandler ProgressChanged;
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            return Task.FromResult(PreconditionStatus);
        }

        public FirmwareVersion FirmwareFileVersion { get; private set; }
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }
        public RegionId LanguagePackRegion { get; set; }
        public RegionId TunePackRegion { get; set; }
        public FirmwareBuildVector BuildVectorInfo => buildVector;
        public LanguageId LanguageCode { get; set; }

        /// <summary>
        /// Returns false when either version is unknown, for example before InitializeAsync or
        /// after a failed device read. Otherwise it compares the two with ==.
        /// </summary>
        public bool IsFirmwareUpToDate
        {
            get
            {
                if(DeviceFirmwareVersion is null || FirmwareFileVersion is null)
                {
                    return false;
                }
                return this.DeviceFirmwareVersion == this.FirmwareFileVersion;
            }
        }
        public bool IsFirmwareUpToDateButDesiredLanguageIsWrong => false;

        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public bool CreateLogFile { get; set; }

        public bool AllowNoDockedHeadset { get; set; }

        /// <summary>
        /// targetDevice sits in a mutable field because the update flow swaps it for the
        /// reconnected device after each reboot.
        /// </summary>
        internal BulkUsbFirmwareUpdater(ILogger logger, string firmwareFile, IFwuGnpDevice targetDevice, BulkUsbConfiguration configuration)
        {
            this.logger = logger;
            this.configuration = configuration;
            this.firmwareFile = firmwareFile;
            this.targetDevice = targetDevice;
        }

        public Task StartUpdateAsync()
        {
            return StartUpdate(false);
        }

        public Task TransferFirmwareAsync()
        {
            return StartUpdate(true);
        }

        private async Task StartUpdate(bool transferOnly)
        {
            // Any status other than Ok throws, including FirmwareAlreadyUpToDate.
            if (PreconditionStatus != PreconditionStatusCode.Ok)
            {
                throw new PreconditionNotSatisfiedException(preconditionStatus);
            }

            var progressReporter = new ProgressReporter(this.ProgressChangedHandler);

            var stageProgressDefs = new List<StageControl.StageProgressDefinition>();

            // The weights form the progress scale. Transfer-only gives its single stage all 100.
            // The full flow's six weights also sum to 100 (15+40+5+20+15+5) and match, in order,
            // file transfer, system update, reboot, library merge, subsystem update and reboot.
            if (transferOnly)
            {
                stageProgressDefs.Add(new StageProgressDefinition("Transferring file..", 100));
            }
            else
            {
                stageProgressDefs.Add(new StageProgressDefinition("Transferring file..", 15));
                stageProgressDefs.Add(new StageProgressDefinition("Updating system..", 40));
                stageProgressDefs.Add(new StageProgressDefinition("Rebooting..", 5));
                stageProgressDefs.Add(new StageProgressDefinition("Updating system..", 20));
                stageProgressDefs.Add(new StageProgressDefinition("Updating subsystem..", 15));
                stageProgressDefs.Add(new StageProgressDefinition("Rebooting..", 5));
            }

            var stageProgressDefsIterator = new StageProgressIterator(stageProgressDefs);
            var stageProgressReporter = new StageProgressReporter(progressReporter, stageProgressDefsIterator);

            await Task.Delay(100);

            // The task is not awaited, so the caller gets control back while the stages run.
            // Errors inside the flow are caught there and surface only as a failed final progress
            // report.
            Task.Run(() => this.ExecuteUpdateFlowAsync(transferOnly, stageProgressReporter, stageProgressDefsIterator));
        }

        public TimeSpan GetMaxUpdateTimeout()
        {
            // A fixed 30 minutes, independent of the per-stage timeouts set in
            // ExecuteUpdateFlowAsync.
            return TimeSpan.FromMinutes(30);
        }

        public void Dispose()
        {
            try
            {
                this.firmwareFile = null;
                // buildVector is null unless InitializeAsync loaded it, so the delete is skipped
                // in that case.
                this.buildVector?.Delete();
            }
            catch (Exception)
            {
                // We don't want to crash the manager. Do nothing.
            }
        }

        public async Task InitializeAsync()
        {
            // Each check stops at the first failure and leaves its own status code, so later reads
            // such as the serial number are skipped.
            if (!File.Exists(this.firmwareFile))
            {
                this.preconditionStatus = PreconditionStatusCode.FileNotFound;
                return;
            }

            // Obtain version from device.
            try
            {
                this.DeviceFirmwareVersion = await targetDevice.GetGnpFirmwareVersionAsync();
            }
            catch (Exception)
            {
                this.preconditionStatus = PreconditionStatusCode.HeadsetNotResponding;
                return;
            }

            // Load firmware file's build vector.
            try
            {
                buildVector = BuildVectorReader.Load(firmwareFile);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "BuildVectorReader.Load exception.");
                this.preconditionStatus = PreconditionStatusCode.InvalidFirmwareFile;
                return;
            }

            // Check if firmware file's build vector contains device's PID.
            if (!buildVector.IsUsbPidSupported(targetDevice.FirmwareUpdateModeProductId))
            {
                this.preconditionStatus = PreconditionStatusCode.FirmwareFileDoesNotContainSupportedPid;
                return;
            }

            // Read Serial Number in order to check if the device is available.
            serialNumber = await targetDevice.GetSerialNumberAsync();

            // Set just before the comparison because IsFirmwareUpToDate reads this property. An
            // equal version blocks the update with FirmwareAlreadyUpToDate, and only a differing
            // one gives Ok.
            FirmwareFileVersion = buildVector.MainVersion;
            this.preconditionStatus = IsFirmwareUpToDate ?
                PreconditionStatusCode.FirmwareAlreadyUpToDate :
                PreconditionStatusCode.Ok;
        }

        private async Task ExecuteUpdateFlowAsync(bool transferOnly, IStageProgressReporter progressReporter, IStageProgressIterator stageProgressIterator)
        {
            var deviceFactory = new BulkDeviceFactory(logger);
            // The file transfer addresses the device by its normal-mode product id and the serial
            // number read in InitializeAsync.
            var normalModeProductId = this.targetDevice.NormalModeProductId;
            var systemUpdateTimeout = TimeSpan.FromMinutes(10);
            var subsystemUpdateTimeout = TimeSpan.FromMinutes(6);
            var libraryMergeTimeout = TimeSpan.FromMinutes(6);
            var rebootTimeout = TimeSpan.FromMinutes(3);
            var disconnectTimeout = TimeSpan.FromSeconds(30);

            try
            {
                // Execute stages in sequence
                var fileTransferStage = new FileTransferStage(logger, progressReporter, deviceFactory, normalModeProductId, serialNumber, firmwareFile);
                // Passing false keeps the iterator on its first definition, because the transfer
                // is the first stage in both layouts.
                await this.ExecuteStage(fileTransferStage, stageProgressIterator, false);

                if (!transferOnly)
                {
                    var systemUpdateStage = new SystemUpdateStage(logger, progressReporter, targetDevice, systemUpdateTimeout, true);
                    await this.ExecuteStage(systemUpdateStage, stageProgressIterator, true);

                    var rebootStage = new RebootStage(logger, progressReporter, targetDevice, serialNumber, configuration.RebootAwaiter, disconnectTimeout, rebootTimeout);
                    await this.ExecuteStage(rebootStage, stageProgressIterator, true);
                    // Must take the recreated device, since the reboot stage disposed the instance
                    // that was passed in.
                    targetDevice = rebootStage.RecreatedDevice;

                    var libraryMergeStage = new LibraryMergeStage(logger, progressReporter, targetDevice, libraryMergeTimeout);
                    await this.ExecuteStage(libraryMergeStage, stageProgressIterator, true);

                    // When the library merge saw the done state, the subsystem update and second
                    // reboot are skipped, and their progress definitions are never reached.
                    if (!libraryMergeStage.UpdateDone)
                    {
                        var subsystemUpdateStage = new SystemUpdateStage(logger, progressReporter, targetDevice, subsystemUpdateTimeout, false);
                        await this.ExecuteStage(subsystemUpdateStage, stageProgressIterator, true);

                        var secondRebootStage = new RebootStage(logger, progressReporter, targetDevice, serialNumber, configuration.RebootAwaiter, disconnectTimeout, rebootTimeout);
                        await this.ExecuteStage(secondRebootStage, stageProgressIterator, true);
                        targetDevice = secondRebootStage.RecreatedDevice;
                    }

                    // Verify version
                    logger.LogDebug($"Update verification started");
                    var currentVersion = await targetDevice.GetFirmwareVersionAsync();
                    // A device reporting any version other than the file's counts as a failed
                    // update.
                    if (currentVersion != this.FirmwareFileVersion)
                    {
                        throw new FirmwareUpdateFailedException("Firmware update failed. Firmware was reverted to original version");
                    }
                    logger.LogDebug($"Update verification completed");
                }

                // In transfer-only mode this is reached right after the file transfer.
                progressReporter.ReportFinalProgress("Update complete", true);
            }
            catch (Exception ex)
            {
                // Any stage exception, including timeouts and a version mismatch, ends the flow
                // here. It is reported as a failed final progress rather than rethrown.
                logger.LogError(ex, "Update failed");
                progressReporter.ReportFinalProgress("Update failed", false);
            }
        }

        private Task ExecuteStage(IStage stage, IStageProgressIterator stageProgressIterator, bool moveNextBeforeExecuting)
        {
            // Info is read before the iterator advances, so the log can name both the old stage
            // and the new one.
            var oldStageInfo = stageProgressIterator.StageProgress.Info;

            // When moveNextBeforeExecuting is set, the iterator advances first, so the stage
            // reports progress against its own definition. Running out of definitions throws
            // before the stage starts.
            if (moveNextBeforeExecuting && !stageProgressIterator.NextStage())
            {
                throw new IndexOutOfRangeException($"[{stageProgressIterator.StageProgress.Info}] is the last stage");
            }

            var newStageDef = stageProgressIterator.StageProgress;

            logger.LogDebug($"Moving from stage [{oldStageInfo}] to [{newStageDef.Info}]");
            // Returns the stage's task without awaiting it. Callers await each one, so the stages
            // run strictly one after another.
            return stage.ExecuteAsync();
        }

        private void ProgressChangedHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            // Forwards to subscribers if there are any; with none, the progress update is dropped.
            ProgressChanged?.Invoke(percentCompleted, status, updateEnded, message);
        }
    }
}
