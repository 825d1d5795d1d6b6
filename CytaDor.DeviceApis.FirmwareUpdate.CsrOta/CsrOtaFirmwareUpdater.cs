using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DfuEngineWrapper;

using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater;
using CytaDor.DeviceApis.FirmwareUpdate.Dfu;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    /// <summary>
    /// Performs a firmware image update via CSR OTA
    /// </summary>
    public class CsrOtaFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable, IFirmwareTransferer, IDeferrableStarter
    {
        /// <summary>
        /// Default preload count, used unless the build vector supplies its own maximum.
        /// </summary>
        const int PRELOAD_COUNT = 100;

        readonly int fwUpdateModePid;
        readonly ILogger logger;
        readonly IPartitionFactory partitionFactory;

        DfuApi csrDfuApi;
        string firmwareFile;
        IFwuGnpDevice targetDevice;
        FirmwareBuildVector buildVector;
        PreconditionStatusCode preconditionStatus;
        long totalFwSize;
        long totalBytesTransferred;
        int preloadCount;
        LanguageId currentLanguageCode;

        readonly CsrOtaConfiguration configuration;

        readonly IDfuFirmwareFileReader dfuFirmwareFileReader;
        readonly IProtocolPreconditionChecker preconditionChecker;
        readonly ProgressReporter progressReporter;
        LanguageId languageCode;
        bool skipSubtargetUpdateIfUpToDate;

        /// <summary>
        /// Event triggered when the progress of the firmware update has advanced
        /// </summary>
        public event FirmwareUpdateProgressHandler ProgressChanged;

        internal CsrOtaFirmwareUpdater(ILogger logger,
                                       IProtocolPreconditionChecker preconditionChecker,
                                       string firmwareFile,
                                       IFwuGnpDevice targetDevice,
                                       CsrOtaConfiguration configuration)
        {
            this.logger = logger;
            this.preconditionChecker = preconditionChecker;
            this.firmwareFile = firmwareFile;
            this.targetDevice = targetDevice;
            this.configuration = configuration;
            // The firmware-update-mode PID must have a value here; it is later matched against the
            // PIDs the firmware file supports.
            fwUpdateModePid = targetDevice.FirmwareUpdateModeProductId.Value;
            partitionFactory = new PartitionFactory(logger);
            progressReporter = new ProgressReporter(ProgressChangedHandler);
            dfuFirmwareFileReader = new DfuFirmwareFileReader(logger);
        }

        PreconditionStatusCode PreconditionStatus
        {
            get
            {
                // AlreadyUpToDate is only kept while up-to-date targets are being skipped;
                // otherwise it is turned into OK, and the field itself is rewritten.
                if (preconditionStatus == PreconditionStatusCode.AlreadyUpToDate && !SkipSubtargetUpdateIfUpToDate)
                {
                    // Update is required if up-to-date but not skipping up-to-date images
                    preconditionStatus = PreconditionStatusCode.OK;
                }

                return preconditionStatus;
            }
        }

        /// <summary>
        /// Returns the precondition status for performing FW update
        /// </summary>
        /// <returns>A task with the status code</returns>
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            return Task.FromResult(PreconditionStatus);
        }

        /// <summary>
        /// Gets the raw firmware file version
        /// </summary>
        /// <remarks>
        /// PREconditions have been checked
        /// </remarks>
        public FirmwareVersion FirmwareFileVersion { get; private set; }

        /// <summary>
        /// Gets the raw device firmware version for the main FW
        /// </summary>
        /// <remarks>
        ///  PREconditions have been checked
        /// </remarks>
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }

        /// <summary>
        /// Gets or sets the region pack to use on download
        /// </summary>
        public RegionId LanguagePackRegion { get; set; }

        /// <summary>
        /// Gets or sets the tune pack to use on download
        /// </summary>
        public RegionId TunePackRegion { get; set; }

        /// <summary>
        /// Gets the build vector values for the primary FW target
        /// </summary>
        public FirmwareBuildVector BuildVectorInfo => buildVector;

        /// <summary>
        /// Gets or sets the language to update the firmware with
        /// </summary>
        public LanguageId LanguageCode
        {
            get => languageCode;
            set
            {
                languageCode = value;
                UpdatePreconditionStatus();
            }
        }

        /// <summary>
        /// Gets a value indicating whether the firmware file version is the same as
        /// the device firmware version.
        /// </summary>
        /// <remarks>
        /// Full Firmware File version includes the Language version
        /// For example:  1.2.3.4-gr
        /// </remarks>
        /// <remarks>
        /// Precondition: Device Firmware is connected via GNP
        /// </remarks>
        public bool IsFirmwareUpToDate
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null)
                {
                    // We don't know about 1 of the versions. So we assume we're not up to date.
                    return false;
                }

                // A known device language that differs from the requested one means the device is
                // not up to date even when the versions match.
                if (currentLanguageCode != null && LanguageCode != null && currentLanguageCode != LanguageCode)
                {
                    return false;
                }

                // Matching versions count as up to date only while up-to-date targets are skipped,
                // so turning skipping off forces an update.
                return DeviceFirmwareVersion == FirmwareFileVersion && SkipSubtargetUpdateIfUpToDate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the device firmware is at the same version
        /// as the file, but we intend to update to a new language
        /// </summary>
        public bool IsFirmwareUpToDateButDesiredLanguageIsWrong
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null)
                {
                    // We don't know about 1 of the versions. So we assume we're not up to date.
                    return false;
                }

                if (DeviceFirmwareVersion != FirmwareFileVersion)
                {
                    return false;
                }

                // Same version but a different language means the language content must still be
                // downloaded.
                if (currentLanguageCode != null && LanguageCode != null && currentLanguageCode != LanguageCode)
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to skip updating subtargets when they are already
        /// up to date.
        /// </summary>
        /// <remarks>
        /// If you're updating an EEP that's part of a combo. We skip updating EEP by default
        /// because the EEP is usually already on the required firmware version. Setting
        /// this value to True changes that behavior and forces the EEP to be updated.
        /// </remarks>
        public bool SkipSubtargetUpdateIfUpToDate
        {
            get => skipSubtargetUpdateIfUpToDate;
            set
            {
                skipSubtargetUpdateIfUpToDate = value;
                UpdatePreconditionStatus();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to create a log file
        /// for verification and debugging purposes.
        /// </summary>
        public bool CreateLogFile { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to return an error if there are no
        /// docked headsets.
        /// </summary>
        /// <remarks>
        /// Some devices allow a user to update without
        /// any headsets docked.
        /// </remarks>
        public bool AllowNoDockedHeadset { get; set; }

        /// <summary>
        /// Transfers the firmware image to the designated device but does not initiate flashing
        /// </summary>
        /// <returns>A task representing the asynchronous operation</returns>
        public Task TransferFirmwareAsync()
        {
            return StartUpdate(UpdateFlow.TransferOnly);
        }

        /// <summary>
        /// Starts an update to the firmware image on the designated device that is activated on the next reset of the device
        /// </summary>
        /// <returns>A task representing the asynchronous operation</returns>
        public Task StartUpdateDeferredAsync()
        {
            return StartUpdate(UpdateFlow.DeferUpdate);
        }

        /// <summary>
        /// Starts an update to the firmware image on the designated device
        /// </summary>
        /// <returns>A task representing the asynchronous operation</returns>
        public Task StartUpdateAsync()
        {
            return StartUpdate(UpdateFlow.StandardUpdate);
        }

        private async Task StartUpdate(UpdateFlow flow)
        {
            CheckIfFlowIsSupportedByDevice(flow);

            // Checked before the device preconditions so a missing headset language file is
            // reported as NoContentForLanguage.
            if (buildVector != null && buildVector.HasLanguageSpecificFirmwareFiles && !IsHeadsetLanguageFilePresent(LanguageCode))
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.NoContentForLanguage);
            }

            var preconditionStatus = await preconditionChecker.CheckFirmwareUpdatePreconditionsAsync();
            if (!preconditionStatus.ReadForUpdate)
            {
                // Only the first missing precondition is reported.
                throw new PreconditionNotSatisfiedException(preconditionStatus.MissingPreconditions.First());
            }

            if (PreconditionStatus != PreconditionStatusCode.OK)
            {
                throw new PreconditionNotSatisfiedException(this.preconditionStatus);
            }

            var filesToDownload = new List<PartitionFile>();
            if (buildVector != null)
            {
                if (this.configuration.SplitImage)
                {
                    var tunesVersion = await targetDevice.GetTunesPackVersionAsync(targetDevice.PrimaryGnpAddress);
                    // Deferred updates also count as transfer-only for choosing files, because
                    // flashing happens at the next restart.
                    var transferOnly = flow == UpdateFlow.TransferOnly || flow == UpdateFlow.DeferUpdate;
                    filesToDownload.AddRange(CsrOtaPartitionFilesFactory.CreatePartitionFilesForSplitImageDownload(buildVector,
                                                                                 LanguageCode,
                                                                                 IsFirmwareUpToDateButDesiredLanguageIsWrong,
                                                                                 SkipSubtargetUpdateIfUpToDate,
                                                                                 transferOnly,
                                                                                 currentLanguageCode,
                                                                                 tunesVersion));
                }
                else
                {
                    filesToDownload.AddRange(CsrOtaPartitionFilesFactory.CreatePartitionFilesForDownload(buildVector,
                                                                                                     LanguageCode,
                                                                                                     IsFirmwareUpToDateButDesiredLanguageIsWrong,
                                                                                                     SkipSubtargetUpdateIfUpToDate));
                }
            }
            else
            {
                filesToDownload.AddRange(CsrOtaPartitionFilesFactory.CreatePartitionFilesForDownload(firmwareFile, FirmwareFileVersion));
            }

            foreach (var file in filesToDownload)
            {
                // The total size is the denominator of the progress percentage; it is summed
                // across calls and never reset.
                totalFwSize += new FileInfo(file.Filename).Length;
            }

            logger.LogDebug($"Starting FW update using GNP Address {targetDevice.PrimaryGnpAddress}");

            // The transfer runs in the background; the returned task completes once the files are
            // chosen, and the outcome is reported only through ProgressChanged.
            _ = Task.Run(() => ExecuteUpdateFlowAsync(filesToDownload, flow));
        }

        private void CheckIfFlowIsSupportedByDevice(CsrOtaFirmwareUpdater.UpdateFlow flow)
        {
            // Deferred updates need the split-image protocol; any other device is rejected before
            // any work is done.
            if (flow == UpdateFlow.DeferUpdate &&
                targetDevice.FirmwareUpdateProtocolId != FirmwareUpdateProtocolId.CsrOtaSplitImages)
            {
                throw new DeferUpdateNotSupportedByDeviceException("Deferred update not supported by " + targetDevice.Name);
            }
        }

        /// <summary>
        /// Gets the maximum duration of the update process
        /// </summary>
        /// <returns>A timespan</returns>
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(45);
        }

        /// <summary>
        /// Dispose the CSR DFU API
        /// </summary>
        public void Dispose()
        {
            try
            {
                csrDfuApi?.Dispose();
                csrDfuApi = null;
                firmwareFile = null;
                // Errors while disposing are swallowed so Dispose never throws.
                buildVector?.Delete();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Initializes the instance asynchronously
        /// </summary>
        /// <returns>A task representing the asynchronous initialization operation</returns>
        public async Task InitializeAsync()
        {
            preloadCount = PRELOAD_COUNT;

            csrDfuApi = new DfuApi();

            // Initialization stops at the first failure and leaves the matching precondition
            // status for GetPreconditionStatusAsync.
            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FileNotFound;
                return;
            }

            try
            {
                DeviceFirmwareVersion = await targetDevice.GetGnpFirmwareVersionAsync();
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.NoResponseFromDevice;
                return;
            }

            try
            {
                // Split-image devices report their language through the tunes pack, the others
                // through the main language code.
                currentLanguageCode = configuration.SplitImage ? await targetDevice.GetTunesLanguageCodeAsync() : await targetDevice.GetLanguageCodeAsync();
                // The backing field is set directly so the setter does not recompute the
                // precondition status halfway through initialization.
                languageCode = currentLanguageCode;
            }
            catch (Exception)
            {
                logger.LogDebug("Could not read current language from the device");
            }

            // A .zip file is read as a build vector; any other file is read as a single DFU file.
            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    buildVector = BuildVectorReader.Load(firmwareFile);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "BuildVectorReader.Load exception.");
                    preconditionStatus = PreconditionStatusCode.UnsupportedFirmwareFileFormat;
                    return;
                }

                if (!buildVector.IsUsbPidSupported(new ProductId(fwUpdateModePid)))
                {
                    // PID Mismatch
                    preconditionStatus = PreconditionStatusCode.WrongHeadset;
                    return;
                }

                if (buildVector.MaxPreloadCount.HasValue)
                {
                    preloadCount = buildVector.MaxPreloadCount.Value;
                }

                FirmwareFileVersion = buildVector.MainVersion;

                // If no firmware file exists for the device language, US English is chosen
                // instead.
                if (buildVector.HasLanguageSpecificFirmwareFiles && !buildVector.FirmwareFiles.WithLanguage(LanguageCode).Any())
                {
                    languageCode = LanguageId.EnglishUS;
                }
            }
            else
            {
                var dfuFile = dfuFirmwareFileReader.LoadFrom(firmwareFile);
                dfuFile.ValidateForDfuProductId(new ProductId(fwUpdateModePid));

                FirmwareFileVersion = dfuFile.FirmwareVersion;
            }

            // Up-to-date is decided only now that both versions and the language are known.
            preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.AlreadyUpToDate : PreconditionStatusCode.OK;
        }

        private Task ExecuteUpdateFlowAsync(IEnumerable<PartitionFile> filesToDownload, UpdateFlow flow)
        {
            var startTime = DateTime.Now;

            return Task.Run(async () =>
            {
                try
                {
                    if (await IsFileTransferRequiredAsync(flow))
                    {
                        // With split images only the first file (RAM + RO) is sent before the
                        // reboot; the second (RW) follows afterwards.
                        if (configuration.SplitImage)
                        {
                            // First: Update the first partition (RAM + RO)
                            await UpdateAllPartitions(filesToDownload.Take(1));
                        }
                        else
                        {
                            await UpdateAllPartitions(filesToDownload);
                        }
                    }

                    // Transfer-only stops here, leaving flashing to a later start.
                    if (flow != UpdateFlow.TransferOnly)
                    {
                        await InitiateFlashingAsync(flow);

                        if (configuration.SplitImage && flow != UpdateFlow.DeferUpdate)
                        {
                            // The serial number is read before the reboot so the same device can
                            // be found again once it reconnects.
                            var serialNumber = await targetDevice.GetSerialNumberAsync(targetDevice.PrimaryGnpAddress);
                            await ForceRebootAsync();
                            // With a single file there is no RW part, so the second pass is
                            // skipped after the reboot.
                            if (BothSplitImagesMustBeUpdated(filesToDownload))
                            {
                                // The old device handle is unusable after the reboot; the next
                                // partition must use the reconnected one.
                                await WaitForNormalModeAsync(configuration.RebootAwaiter, targetDevice.PrimaryGnpAddress, targetDevice.ProductId, serialNumber);

                                // Update the second partition (RW)
                                await UpdateAllPartitions(filesToDownload.Skip(1).Take(1));

                                logger.LogDebug("Start flashing");
                                await targetDevice.SendStartFlashingAsync();

                                await ForceRebootAsync();
                            }
                        }
                    }

                    // Completion is reported even when no transfer happened, for example when the
                    // device does not support transfer-only.
                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.UpdateComplete, true, "Update completed");
                    var now = DateTime.Now;

                    logger.LogDebug($"OTA FW update completed at {now:HH:mm:ss.fff}. Duration: {now - startTime}");
                }
                catch (FirmwareUpdateFailedException ex)
                {
                    logger.LogDebug(ex, ex.Message);
                    progressReporter.Error(FirmwareUpdateProgressStatus.UnrecoverableError, ex.Message);
                }
                catch (Exception ex)
                {
                    logger.LogDebug(ex, ex.Message);
                    progressReporter.Error(FirmwareUpdateProgressStatus.UnrecoverableError, "Update failed");
                }
            });
        }

        private async Task InitiateFlashingAsync(UpdateFlow flow)
        {
            logger.LogDebug(flow == UpdateFlow.DeferUpdate ? "Defer update" : "Start flashing");
            await targetDevice.SendStartFlashingAsync();
        }

        private bool BothSplitImagesMustBeUpdated(IEnumerable<PartitionFile> filesToDownload)
        {
            // A split-image download holds at most two files: RAM + RO first, then RW.
            return filesToDownload.Count() == 2;
        }

        private async Task<bool> IsFileTransferRequiredAsync(UpdateFlow flow)
        {
            // Transfer-only is skipped for devices whose group is 8; every other flow always
            // transfers.
            return flow != UpdateFlow.TransferOnly || await TransferOnlySupportedByDevice();
        }

        private async Task ForceRebootAsync()
        {
            logger.LogDebug("Force reboot");
            if (!await targetDevice.RebootAsync())
            {
                throw new FirmwareUpdateFailedException("Could not reboot device");
            }
        }

        private async Task WaitForNormalModeAsync(DeviceRebootAwaiter rebootAwaiter, Address gnpAddress, ProductId productId, SerialNumber serialNumber)
        {
            await rebootAwaiter.WaitForDeviceDisconnectAsync(targetDevice, TimeSpan.FromSeconds(10), default(System.Threading.CancellationToken));

            targetDevice.Dispose();
            // The device counts as reconnected only when both product ID and serial number match,
            // so another device in normal mode is not taken instead.
            targetDevice = await rebootAwaiter.WaitForDeviceInNormalModeAsync(async d =>
            {
                return (productId == d.ProductId) && (serialNumber == await d.GetSerialNumberAsync(gnpAddress));
            }, TimeSpan.FromSeconds(120), default(System.Threading.CancellationToken));
        }

        private async Task UpdateAllPartitions(IEnumerable<PartitionFile> filesToDownload)
        {
            // If every partition already has the wanted version and language, nothing is sent; one
            // outdated partition causes all of them to be resent.
            var filesToUpdate = await AreAllPartitionsUpdated(filesToDownload) ? Array.Empty<PartitionFile>() : filesToDownload;

            foreach (var partitionFile in filesToUpdate)
            {
                var protocolConfiguration = new ProtocolConfiguration()
                    .WithPreloadCount(preloadCount)
                    .WithExtendedChunkNumbers(configuration.ExtendedChunkNumbers);
                var partition = partitionFactory.CreatePartition(targetDevice, partitionFile, protocolConfiguration);

                partition.ProgressChanged += Partition_ProgressChanged;

                logger.LogDebug($"Updating partition {partitionFile.Partition} for {targetDevice.Name} using GNP address {targetDevice.PrimaryGnpAddress}");
                var stats = await partition.UpdateAsync();
                // Bytes sent so far are added up so the progress of the next partition continues
                // from there.
                totalBytesTransferred += stats.BytesTransferred;

                partition.ProgressChanged -= Partition_ProgressChanged;

                partition.Dispose();
            }
        }

        private bool IsHeadsetLanguageFilePresent(LanguageId languageId)
        {
            var files = buildVector.GetFiles(ContentID.Normal, ContentID.DFU, ContentID.MassProductionDfu)
                .WithTarget(TargetID.Headset)
                .WithLanguage(languageId);

            return files.Any();
        }

        private async Task<bool> TransferOnlySupportedByDevice()
        {
            var gnpDeviceType = await targetDevice.GetDeviceTypeAsync(targetDevice.PrimaryGnpAddress);
            return (gnpDeviceType.Group != 8);
        }

        void Partition_ProgressChanged(long bytesTransferred, FirmwareUpdateProgressStatus status, string message)
        {
            // Progress covers all files, e.g. 3 MB done before plus 1 MB in the current partition
            // of 8 MB total gives 50.
            ProgressChanged?.Invoke((int)(100 * (bytesTransferred + totalBytesTransferred) / totalFwSize), status, false, message);
        }

        private void ProgressChangedHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            ProgressChanged?.Invoke(percentCompleted, status, updateEnded, message);
        }

        void UpdatePreconditionStatus()
        {
            // A requested language without a matching firmware file overrides any other status.
            if (buildVector != null && LanguageCode != null)
            {
                if (buildVector.HasLanguageSpecificFirmwareFiles && !buildVector.FirmwareFiles.WithLanguage(LanguageCode).Any())
                {
                    preconditionStatus = PreconditionStatusCode.NoContentForLanguage;
                    return;
                }
            }

            // Error statuses are kept; only OK and AlreadyUpToDate are recomputed when the
            // language or the skip setting changes.
            if (preconditionStatus == PreconditionStatusCode.OK || preconditionStatus == PreconditionStatusCode.AlreadyUpToDate)
            {
                // If the precondition status is updated and the status used to indicate that
                // an update was needed (or has been set to "OK", change the precondition status
                // appropriately
                preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.AlreadyUpToDate : PreconditionStatusCode.OK;
            }
        }

        private async Task<bool> AreAllPartitionsUpdated(IEnumerable<PartitionFile> filesToDownload)
        {
            foreach (var partitionFile in filesToDownload)
            {
                if (!partitionFile.Partition.HasValue)
                {
                    return false; // a file without a partition (a single .dfu file) cannot be selected and read back
                }

                try
                {
                    // The partition number is sent as one byte, so numbers above 255 are
                    // truncated.
                    await targetDevice.SelectPartitionAsync(new LanvaRen.DataTypes.Raw(new byte[] {(byte) partitionFile.Partition.Value}));
                    var version = await targetDevice.ReadSoftwareVersionAsync();

                    if (partitionFile.Version != version.FirmwareVersion ||
                    (partitionFile.LanguageId != null && partitionFile.LanguageId != version.LanguageId))
                    {
                        return false;
                    }
                }
                catch (GnpNackException e)
                {
                    // A device that does not know the partition command is treated as needing the
                    // update; any other NACK is rethrown.
                    if (e.Nack == NACKSubcommand.UNKNOWN_SUB_CMD)
                    {
                        return false;
                    }

                    throw;
                }
            }

            return true;
        }

        private enum UpdateFlow
        {
            StandardUpdate,
            TransferOnly,
            DeferUpdate
        }
    }
}
