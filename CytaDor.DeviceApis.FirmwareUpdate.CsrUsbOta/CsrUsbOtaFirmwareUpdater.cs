using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DfuEngineWrapper;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrUsbOta
{
    /// <summary>
    /// A firmware updater for headsets in the low level API.
    /// </summary>
    public class CsrUsbOtaFirmwareUpdater : IFirmwareUpdater, IDisposable
    {
        private const int FLASH_ERASED_EVENT_TIMEOUT_MS = 60000;
        private const int TRANSFER_CHUNK_SIZE = 52;
        private const int TRANSFER_VERIFIED_EVENT_TIMEOUT_MS = 30000;
        private const int PRELOAD_EVENT_TIMEOUT_MS = 15000;
        private const int PRELOAD_COUNT = 100;

        /// <summary>
        /// Declares an event that is called when the progress has changed.
        /// </summary>
        public event FirmwareUpdateProgressHandler ProgressChanged;

        private readonly object stateTransitionHandlerLock;
        private readonly object cleanupLock;
        private readonly int fwUpdateModePid;
        private readonly Address otaTargetGnpAddress;
        private readonly AutoResetEvent preloadEventReceived;
        private readonly ILogger logger;

        private IDevice device;
        private DfuApi csrDfuApi;
        private string firmwareFile;
        private FirmwareBuildVector buildVector;
        private UpdateState currentState;
        private PreconditionStatusCode preconditionStatus;
        private List<int> completedPartitions;
        private long crc;
        private int numberOfPartitionsToUpdate;
        private int chunksTotal;
        private int chunksDone;
        private int partitionChunksTotal;
        private int partitionChunksDone;
        private int preloadCount;
        private int currentLanguageCode;
        private Timer timerFlashErasedEventTimeout;
        private Timer timerTransferVerifiedEventTimeout;
        private Timer timerPreloadEventTimeout;
        private DateTime startTime;
        private StateTransitionDelegate stateTransitionHandler;
        private byte[] dfuFileData;
        private IUsbOtaWorkQueue workQueue;
        private int languageCode;

        internal CsrUsbOtaFirmwareUpdater(ILogger logger, IDevice device, string firmwareFile, int dfuPid, int gnpAddress)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (firmwareFile == null)
            {
                throw new ArgumentNullException(nameof(firmwareFile));
            }

            this.logger = logger;
            this.device = device;
            this.firmwareFile = firmwareFile;
            this.fwUpdateModePid = dfuPid;
            otaTargetGnpAddress = Address.Get(gnpAddress);
            stateTransitionHandlerLock = new object();
            cleanupLock = new object();
            preloadEventReceived = new AutoResetEvent(false);

            workQueue = new UsbOtaWorkQueue(logger);
            workQueue.Start();

            device.DeviceRemoved += OnDeviceDetached;
            device.GnpEventDataReceived += OnGnpEventDataReceived;
            Initialize();
        }

        /// <summary>Determine whether or not the preconditions for starting a firmware update is met. Always check if
        /// no value is returned by StartUpdate(). Also, do this if ProgressChanged is raised with 'PreconditionsMet'
        /// status. That status is raised if not all preconditions were allowed to be verified within StartUpdate(),
        /// e.g. if the headset was in sleep mode.</summary>
        /// <returns>
        /// <para><see cref="PreconditionStatusCode.Ok"/> if the response could be read from the device.</para>
        /// <para>Otherwise it returns one of the following values:<br/>
        /// <see cref="PreconditionStatusCode.UpToDate"/>,</para>
        /// <para><see cref="PreconditionStatusCode.NotVerified"/>,</para>
        /// <para><see cref="PreconditionStatusCode.OlderThanBootloader"/>,</para>
        /// <para><see cref="PreconditionStatusCode.FileNotFound"/>,</para>
        /// <para><see cref="PreconditionStatusCode.FileCorrupt"/>,</para>
        /// <para><see cref="PreconditionStatusCode.DeviceNoResponse"/>,</para>
        /// <para><see cref="PreconditionStatusCode.FirmwareInvalidVersionNumber"/>,</para>
        /// <para><see cref="PreconditionStatusCode.IncorrectFirmwareFile"/>,</para>
        /// <para>or <see cref="PreconditionStatusCode.FirmwareInvalidVersionFormat"/>.</para></returns>
        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                // Reading this property can change the stored status: UpToDate becomes Ok
                // permanently once skipping is disabled.
                if (preconditionStatus == PreconditionStatusCode.UpToDate && SkipSubtargetUpdateIfUpToDate == false)
                {
                    preconditionStatus = PreconditionStatusCode.Ok;
                }
                return preconditionStatus;
            }
        }

        /// <summary>
        /// Get the firmware version for the firmware file.
        /// </summary>
        public FirmwareVersion FirmwareFileVersion { get; private set; }

        /// <summary>
        /// Get the firmware version in the device.
        /// </summary>
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }

        /// <summary>
        /// Get or set the language pack region to use. Use with care.
        /// </summary>
        public int LanguagePackRegion { get; set; }
        
        /// <summary>
        /// Get or set the tune pack region to use. Use with care.
        /// </summary>
        public int TunePackRegion { get; set; }

        /// <summary>
        /// Get Build Vector Information.
        /// </summary>
        public FirmwareBuildVector BuildVectorInfo
        {
            get { return buildVector; }
        }

        /// <summary>
        /// Set the language of the firmware that will be updated.<br/>
        /// You can get the supported language codes by calling static method DeviceInfo.IsoLanguagesSupported(string, string).
        /// </summary>
        public int LanguageCode
        {
            get
            {
                return languageCode;
            }
            set
            {
                languageCode = value;

                // Changing the language can clear IncorrectFirmwareFile when the build vector has
                // files for the new code. It never sets that error. Other error states are left
                // untouched.
                if (preconditionStatus == PreconditionStatusCode.IncorrectFirmwareFile)
                {
                    if (buildVector != null && buildVector.FirmwareFiles.Any(x => x.Language?.Id == LanguageCode))
                    {
                        preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.UpToDate : PreconditionStatusCode.Ok;
                        return;
                    }
                }
                else if (preconditionStatus == PreconditionStatusCode.Ok || preconditionStatus == PreconditionStatusCode.UpToDate)
                {
                    preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.UpToDate : PreconditionStatusCode.Ok;
                }
            }
        }
        
        /// <summary>
        /// Determine whether or not the firmware in the device (headset or dongle) already is at the same version 
        /// as the one with which the updater is created.<br/>
        /// In that case PreconditionStatus will be set with the error code 'UpToDate'.<br/>
        /// If the property is true and you want the update (for some reason), please set property SkipSubtargetUpdateIfUpToDate to false before you call StartUpdate().
        /// </summary>
        public bool IsFirmwareUpToDate 
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null)
                {
                    return false;
                }

                // A language change counts as not up to date, but only when both the device
                // language and the chosen language are known, meaning nonzero.
                if (currentLanguageCode != 0 && LanguageCode != 0 && currentLanguageCode != LanguageCode)
                {
                    return false;
                }
                // This is also false when SkipSubtargetUpdateIfUpToDate is false. This keeps the
                // UpToDate status from appearing in that case.
                return (DeviceFirmwareVersion == FirmwareFileVersion && SkipSubtargetUpdateIfUpToDate);
            }
        }

        /// <summary>
        /// Gets a value indicating if the firmware is up-to-date but the desired language is not correct.
        /// </summary>
        public bool IsFirmwareUpToDateButDesiredLanguageIsWrong
        {
            get
            {
                if (DeviceFirmwareVersion == null || FirmwareFileVersion == null)
                {
                    return false;
                }

                if (DeviceFirmwareVersion != FirmwareFileVersion)
                {
                    return false;
                }

                if (currentLanguageCode != 0 && LanguageCode != 0 && currentLanguageCode != LanguageCode)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Determine whether or not to skip updating the firmware in the device if the firmware in the file has the same version number as in the device.
        /// Default is true. The ProgressChanged event will be raised and the PreconditionStatus will be set with the warning code 'UpToDate'.
        /// </summary>
        public bool SkipSubtargetUpdateIfUpToDate { get; set; } = true;

        /// <summary>
        /// Determine whether or no to create the internal Device API log file. The file is placed in the same folder as this assembly libraray.
        /// </summary>
        public bool CreateLogFile { get; set; }

        /// <summary>Determine whether or not it is required to install a custom USB driver for the firmware update.</summary>
        /// <returns>A boolean value indicating whether or not it is required to install a custom USB driver for the firmware update.</returns>
        public bool IsCustomDriverRequired { get { return false; } }

        /// <summary>Determine whether or not the custom USB driver requires admin rights to be able to be installed.</summary>
        /// <returns>A boolean value indicating whether or not admin rights are required to install the custom USB driver.</returns>
        public bool IsAdminRightsRequiredForDriverInstallation { get { return false; } }

        /// <summary>
        /// Not used.<br/>
        /// Determine whether or not to continue the update even though there is not a headset with a 'Bluetooth pairing cradle' docked.<br/>
        /// <b>Caution:</b> The headset might not get updated if not docked! Use only if you are testing and know what you are doing!
        /// </summary>
        public bool AllowNoDockedHeadset { get; set; }

        /// <summary>
        /// Gets a boolean indicating if the headset must be removed from its docking cradle to be able to start the firmware recovery (only used if update has failed).
        /// </summary>
        public bool HeadsetMustBeUndockedBeforeRecovery { get { return false; } }

        /// <summary>
        /// Gets the last known library error code on Windows. 0 if no error occurred.
        /// </summary>
        public int LibraryErrorCode { get { return 0; } }

        /// <summary>
        /// Start updating the firmware in the device (headset).<br/>
        /// Before calling the method please observe the following:<br/>
        /// 1. The firmware filename given as argument to the contructor must exist.<br/>
        /// 2. The user must make sure that the headset has battery status at least at level 'Medium'.<br/>
        /// 3. Check if admin rights are required (for some headset models) by checking property 'IsAdminRightsRequiredForDriverInstallation'.
        /// If True then make sure your application runs under admin rights (elevated).<br/>
        /// 4. Without a docking cradle with a dongle calling this method should be done when the headset is powered off (unless firmware update mode is not already on).<br/>
        /// 5. With a docking cradle, and with no other docking cradles with headsets, just put the headset on the stand. The method will wait until the headset is ready for the update.<br/>
        /// If the headset is not able to start the firmware update mode it will be rebooted by the method so the user needs to take the headset off the stand during the reboot.<br/>
        /// 6. It happens that the firmware file is not suited for any headset (PreconditionStatus will be set with 'IncorrectFirmwareFile') when the headset is in skeep mode!
        /// This can happen if the user themselve has switched it on AND put it on a HeadClamp.<br/>
        /// The workaround is to take it off the HeadClamp. 
        /// 7. The update procedure includes checking some <see cref="PreconditionStatus">preconditions</see>.
        /// Check for these as they may change. If the update needs to pause due to a missing precondition it will be set with 
        /// PreconditionStatusCode 'PreconditionsMet' and the ProgressChanged event is raised so that the user can take the appropriate action to fulfil the preconditions.<br/>
        /// Preconditions e.g. are that a headset is docked so that it can be updated or return to the docking station after the update.
        /// If the headset is not docked within a certain amount of time the update will fail.
        /// </summary>
        /// <returns>True if the first steps of the firmware update run successfully. The firmware update will continue
        /// in a background thread, and progress is reported through the ProgressChanged event. 
        /// False, if the update could not be started.<br/>
        /// In the latter case the user is recommended to check the <see cref="PreconditionStatus">preconditions</see> and possibly raise the appropriate error message in the application.</returns>
        public bool StartUpdate()
        {
            // When only the language differs, the partition count is narrowed to language pack
            // partitions. Otherwise the loop in PARTITION_UPDATED would wait for application
            // partitions that are never sent.
            if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector != null && buildVector.FirmwareFiles.Any(x => x.ContentId == ContentID.LanguagePack && x.Language?.Id == LanguageCode))
            {
                numberOfPartitionsToUpdate = buildVector.FirmwareFiles
                    .Where(file => file.Partition.HasValue && file.ContentId == ContentID.LanguagePack)
                    .Select(file => file.Partition.Value)
                    .Distinct().Count();
            }

            // An instance drives a single update. After any run or failure, a new instance is
            // required.
            if (currentState != UpdateState.IDLE)
            {
                // New instance required to restart firmware update
                preconditionStatus = PreconditionStatusCode.InternalError;
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Uninitialized, true, "New instance required to start firmware update again");
                }
                Cleanup();
                return false;
            }

            // If the build vector has language-specific files, there must be a headset application
            // or language pack file for the chosen LanguageCode.
            if (buildVector != null && buildVector.HasLanguageSpecificFirmwareFiles &&
                buildVector.FirmwareFiles.FirstOrDefault(file =>
                    (file.ContentId == ContentID.Application || file.ContentId == ContentID.LanguagePack) &&
                    file.Target.Id == TargetID.HeadsetDevice && file.Language?.Id == LanguageCode) == null)
            {
                preconditionStatus = PreconditionStatusCode.IncorrectFirmwareFile;
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Uninitialized, true, "Language not found in firmware file");
                }
                Cleanup();
                return false;
            }

            // The property is read, not the field, so UpToDate becomes Ok when
            // SkipSubtargetUpdateIfUpToDate is false.
            if (PreconditionStatus != PreconditionStatusCode.Ok)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Uninitialized, true,
                        preconditionStatus == PreconditionStatusCode.UpToDate ? "Firmware is already up-to-date" : "Preconditions are not fulfilled");
                }
                Cleanup();
                return false;
            }

            // Get bytes to transfer
            long bytesToTransfer = 0;
            if (buildVector != null)
            {
                IEnumerable<FirmwareFile> filesToLoad;

                // The file selection mirrors StartUpdateOfNextPartition, so chunksTotal covers
                // exactly the files that will be sent.
                if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector.FirmwareFiles.Any(file => file.ContentId == ContentID.LanguagePack && file.Language?.Id == LanguageCode))
                {
                    filesToLoad = buildVector.FirmwareFiles.Where(file => file.ContentId == ContentID.LanguagePack && file.Target.Id == TargetID.HeadsetDevice &&
                        (!buildVector.HasLanguageSpecificFirmwareFiles || file.Language?.Id == LanguageCode));
                }
                else
                {
                    filesToLoad = buildVector.FirmwareFiles.Where(file =>
                        (file.ContentId == ContentID.Application || file.ContentId == ContentID.LanguagePack) && file.Target.Id == TargetID.HeadsetDevice &&
                        (!buildVector.HasLanguageSpecificFirmwareFiles || file.Language?.Id == LanguageCode));
                }

                foreach (var file in filesToLoad)
                {
                    bytesToTransfer += new FileInfo(file.Filename).Length;
                }
            }
            else
            {
                // Without a build vector, the single DFU file is the whole image.
                dfuFileData = File.ReadAllBytes(firmwareFile);
                bytesToTransfer = dfuFileData.Length;
            }
            chunksDone = 0;
            // The byte total is rounded up per chunk over all files at once. The per-partition
            // rounding in StartUpdateOfNextPartition can give a slightly higher chunk sum, so
            // progress may slightly exceed 100. For example, two 60-byte files give 3 here but 2+2
            // sent. The cast to int limits the total to about 2 GB.
            chunksTotal = ((int)bytesToTransfer + TRANSFER_CHUNK_SIZE - 1)/TRANSFER_CHUNK_SIZE;

            completedPartitions = new List<int>();
            startTime = DateTime.Now;
            logger.LogDebug(string.Format("OTA FW update started at {0:HH:mm:ss.fff}", startTime));

            return StartUpdateOfNextPartition();
        }

        /// <summary>
        /// Returns indicative time remaining between status update events for firmware update
        /// </summary>
        /// <returns></returns>
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30);
        }

        #region IDisposble
        public void Dispose()
        {
            Cleanup();
        }
        #endregion

        /// <summary>
        /// Any failure here records the reason in preconditionStatus and cleans up. The timers are
        /// then never created, and StartUpdate is expected to stop at the precondition check.
        /// </summary>
        private void Initialize()
        {
            stateTransitionHandler = EnterState;
            currentState = UpdateState.IDLE;
            preloadEventReceived.Reset();
            numberOfPartitionsToUpdate = 0;
            preloadCount = PRELOAD_COUNT;

            csrDfuApi = new DfuApi();

            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FileNotFound;
                Cleanup();
                return;
            }

            try
            {
                DeviceFirmwareVersion = device.GetFirmwareVersion(otaTargetGnpAddress);
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.DeviceNoResponse;
                Cleanup();
                return;
            }

            try
            {
                // The language read is optional. If it fails, currentLanguageCode stays 0, which
                // the up-to-date checks treat as unknown.
                currentLanguageCode = device.GetLanguageCode(otaTargetGnpAddress);
                languageCode = currentLanguageCode;
            }
            catch (Exception)
            {
                // Ignore
            }

            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // Get Build Vector Info from build vector
                try
                {
                    buildVector = BuildVectorReader.Load(firmwareFile);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "BuildVectorReader.Load exception: ");
                    preconditionStatus = PreconditionStatusCode.FileCorrupt;
                    Cleanup();
                    return;
                }

                if (!buildVector.IsUsbPidSupported(new ProductId(fwUpdateModePid)))
                {
                    preconditionStatus = PreconditionStatusCode.FirmwareFileDeviceMismatch;
                    Cleanup();
                    return;
                }

                // A build vector can override the default window of 100 chunks per preload event.
                if (buildVector.MaxPreloadCount.HasValue)
                {
                    preloadCount = buildVector.MaxPreloadCount.Value;
                }

                // Only distinct partitions are counted. Several files sharing one partition count
                // once.
                numberOfPartitionsToUpdate = buildVector.FirmwareFiles
                    .Where(file => file.Partition.HasValue)
                    .Select(file => file.Partition.Value)
                    .Distinct().Count();

                FirmwareFileVersion = buildVector.MainVersion;

                // If the file has no firmware for the device's language, the chosen language falls
                // back to 1033.
                if (buildVector.HasLanguageSpecificFirmwareFiles && buildVector.FirmwareFiles.All(file => file.Language?.Id != LanguageCode))
                {
                    languageCode = 1033;
                }
            }
            else if(!IsValidDfuFile())
            {
                Cleanup();
                return;
            }

            timerFlashErasedEventTimeout = new Timer(TimerFlashErasedEventTimeoutTick);
            timerTransferVerifiedEventTimeout = new Timer(TimerTransferVerifiedEventTimeoutTick);
            timerPreloadEventTimeout = new Timer(TimerPreloadEventTimeoutTick);

            preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.UpToDate : PreconditionStatusCode.Ok;
        }

        private void EnterStateAsync(UpdateState newState)
        {
            // Runs the transition on a thread-pool thread, so the caller does not wait for it and
            // does not hold the lock during it. This delegate BeginInvoke is supported on .NET
            // Framework only.
            stateTransitionHandler.BeginInvoke(newState, null, null);
        }

        private void EnterState(UpdateState newState)
        {
            lock (stateTransitionHandlerLock)
            {
                logger.LogDebug(String.Format("CsrUsbOtaFirmwareUpdater - Entering state: {0}", newState));

                // ERROR is terminal. Once reached, no later transition, such as a late timer or a
                // queued async state, changes state or raises progress again.
                if (currentState == UpdateState.ERROR)
                {
                    return;
                }

                currentState = newState;

                switch (newState)
                {
                    case UpdateState.DEVICE_DISCONNECTED:
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(0, FirmwareUpdateProgressStatus.DeviceDisconnected, true, "Device disconnected");
                        }
                        // The state is set to ERROR directly, not through EnterState(ERROR). This
                        // makes later queued transitions no-ops and skips the ERROR log line.
                        currentState = UpdateState.ERROR;
                        Cleanup();
                        break;

                    case UpdateState.WRITE_CRC_INFO_TO_DEVICE:
                        WriteCrcInfoToDevice();
                        break;

                    case UpdateState.TRANSFERRING_DFU_FILE:
                        try
                        {
                            // The first chunk goes alone. The device must answer with a preload
                            // event before the rest of the window is sent. If no event arrives
                            // within 15 s, the update fails.
                            if (partitionChunksDone == 0)
                            {
                                TransferNextFileChunk();
                                currentState = UpdateState.WAITING_FOR_PRELOAD_EVENT;
                                logger.LogDebug(String.Format("CsrUsbOtaFirmwareUpdater: Waiting for FWU_BC_OTA_WRITE_BLOCK_PRELOAD event. Chunks sent: {0}", partitionChunksDone));
                                if (!preloadEventReceived.WaitOne(PRELOAD_EVENT_TIMEOUT_MS))
                                {
                                    if (ProgressChanged != null)
                                    {
                                        ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true,
                                            "Firmware update timeout");
                                    }
                                    EnterStateAsync(UpdateState.ERROR);
                                    return;
                                }
                            }

                            // After the first chunk, at most preloadCount chunks are sent per
                            // window, and never more than remain in the partition. For example,
                            // 250 chunks with a window of 100 go as 1, then 100, 100 and 49.
                            int chunksToSend = Math.Min(preloadCount, partitionChunksTotal - partitionChunksDone);
                            for (int i = 0; i < chunksToSend; i++)
                            {
                                TransferNextFileChunk();
                            }

                            // Verification is only awaited once every chunk of the current
                            // partition is sent. A verify status arriving in any other state is
                            // ignored by OnGnpEventDataReceived.
                            if (partitionChunksDone == partitionChunksTotal)
                            {
                                currentState = UpdateState.WAITING_FOR_VERIFY_STATUS;
                                timerTransferVerifiedEventTimeout.Change(TRANSFER_VERIFIED_EVENT_TIMEOUT_MS, Timeout.Infinite);
                                if (ProgressChanged != null)
                                {
                                    // PRELOAD_COUNT (100) is used here as the percentage scale,
                                    // not as the window size. Progress is chunksDone across all
                                    // partitions over chunksTotal, e.g. 130 of 520 gives 25.
                                    ProgressChanged((PRELOAD_COUNT * chunksDone) / chunksTotal, FirmwareUpdateProgressStatus.Verifying, false,
                                        "Verifying new firmware");
                                }
                            }
                            else
                            {
                                currentState = UpdateState.WAITING_FOR_PRELOAD_EVENT;
                                if (ProgressChanged != null)
                                {
                                    ProgressChanged((PRELOAD_COUNT * chunksDone) / chunksTotal, FirmwareUpdateProgressStatus.Transferring, false,
                                        "Transferring firmware");
                                }
                                logger.LogDebug(String.Format("CsrUsbOtaFirmwareUpdater: Waiting for FWU_BC_OTA_WRITE_BLOCK_PRELOAD event. Partition chunks sent: {0} of {1}", partitionChunksDone, partitionChunksTotal));
                                // This wait blocks while stateTransitionHandlerLock is held.
                                // Preload events are therefore handled off this thread by the work
                                // queue, and that handler takes no lock.
                                if (!preloadEventReceived.WaitOne(PRELOAD_EVENT_TIMEOUT_MS))
                                {
                                    logger.LogDebug("CsrUsbOtaFirmwareUpdater: FWU_BC_OTA_WRITE_BLOCK_PRELOAD event timeout");
                                    if (ProgressChanged != null)
                                    {
                                        ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true,
                                            "Firmware update timeout");
                                    }
                                    EnterStateAsync(UpdateState.ERROR);
                                    return;
                                }
                                // The next window is queued asynchronously instead of by
                                // recursion, so each window releases the lock and the stack
                                // unwinds.
                                EnterStateAsync(UpdateState.TRANSFERRING_DFU_FILE);
                            }
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e, "FWU_BC_OTA_WRITE_BLOCK write exception.");
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true, "Over-the-air update failed");
                            }
                            EnterStateAsync(UpdateState.ERROR);
                        }
                        break;

                    case UpdateState.VERIFICATION_FAILED:
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true, "Firmware verification failed");
                        }
                        EnterStateAsync(UpdateState.ERROR);
                        break;

                    // Wait for next partition update
                    // ------------------------------
                    case UpdateState.PARTITION_UPDATED:
                        try
                        {
                            // The version is sent as three single bytes, so components above 255
                            // are truncated.
                            device.SendGnpWritePacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_SOFTWARE_VERSION, 
                                new Raw(new byte[]{(byte)FirmwareFileVersion.Major, (byte)FirmwareFileVersion.Minor, (byte)FirmwareFileVersion.Patch}));
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e, "CsrUsbOtaFirmwareUpdater exception.");
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true, "Over-the-air update failed");
                            }
                            EnterStateAsync(UpdateState.ERROR);
                            break;
                        }

                        // completedPartitions gets a partition when its transfer starts, not when
                        // it is verified. Its count therefore reaches numberOfPartitionsToUpdate
                        // as the last partition is verified. Files without a partition never add
                        // to it.
                        if (completedPartitions.Count < numberOfPartitionsToUpdate) // Any remaining files to load
                        {
                            logger.LogDebug(String.Format("CsrUsbOtaFirmwareUpdater: completed partitions = {0}, number of partitions = {1}",
                                completedPartitions.Count, numberOfPartitionsToUpdate));
                            if (!StartUpdateOfNextPartition())
                            {
                                EnterStateAsync(UpdateState.ERROR);
                            }
                        }
                        else
                        {
                            // The call is synchronous because the lock is re-entrant on this
                            // thread. Completion runs within the same verified-event handling.
                            EnterState(UpdateState.TRANSFER_COMPLETED);
                        }
                        break;

                    // Wait for new firmware validation
                    // --------------------------------
                    case UpdateState.TRANSFER_COMPLETED:
                        try
                        {
                            logger.LogDebug("Sending GNP_FWU_BC_OTA_DFU_FROM_SQIF command to headset");
                            device.SendGnpWritePacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_DFU_FROM_SQIF);
                            if (ProgressChanged != null)
                            {
                                // Here 100 is the final percentage.
                                ProgressChanged(PRELOAD_COUNT, FirmwareUpdateProgressStatus.Completed, true, "Update completed");
                            }
                            var endTime = DateTime.Now;
                            logger.LogDebug(string.Format("OTA FW update completed at {0:HH:mm:ss.fff}. Duration: {1}", endTime, endTime - startTime));
                            // The update ends in IDLE without Cleanup, so the device events stay
                            // subscribed. A second StartUpdate is rejected only if the state is
                            // not IDLE.
                            EnterState(UpdateState.IDLE);
                        }
                        catch (Exception e)
                        {
                            logger.LogError(e, "CsrUsbOtaFirmwareUpdater exception.");
                            if (ProgressChanged != null)
                            {
                                ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true, "Over-the-air update failed");
                            }
                            EnterStateAsync(UpdateState.ERROR);
                        }
                        break;

                    case UpdateState.ERROR:
                        logger.LogError("OTA FW update failed at " + DateTime.Now.ToShortTimeString());
                        Cleanup();
                        break;

                    case UpdateState.IDLE:
                    case UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED:
                    case UpdateState.WAITING_FOR_VERIFY_STATUS:
                    case UpdateState.WAITING_FOR_PRELOAD_EVENT:
                        break;

                    default:
                        logger.LogWarning("CsrUsbOtaFirmwareUpdater.EnterState: Unknown state: " + newState);
                        break;
                }
            }
        }

        private void TimerFlashErasedEventTimeoutTick(object state)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(0, FirmwareUpdateProgressStatus.EraseFailed, true, "Flash erase timeout");
            }
            EnterState(UpdateState.ERROR);
        }

        /// <summary>
        /// The tick re-checks the state, so a verify event that arrives just before the timer fires
        /// does not also raise an error.
        /// </summary>
        private void TimerTransferVerifiedEventTimeoutTick(object state)
        {
            if (currentState == UpdateState.WAITING_FOR_VERIFY_STATUS)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true,
                        "Firmware verification timeout");
                }
                EnterState(UpdateState.ERROR);
            }
        }

        private void TimerPreloadEventTimeoutTick(object state)
        {
            if (currentState == UpdateState.WAITING_FOR_PRELOAD_EVENT)
            {
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Error, true,
                        "Firmware update timeout");
                }
                EnterState(UpdateState.ERROR);
            }
        }

        private bool IsValidDfuFile()
        {
            string comment = "";
            int vid = 0;
            int pid = 0;
            int bcd = 0;

            // See if DLL can get comment and read VID, PID, and partition from it
            if (!csrDfuApi.IsDFUFileValid(firmwareFile, ref comment, ref vid, ref pid, ref bcd))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareInvalidComment;
                return false;
            }

            logger.LogDebug(String.Format("DFU file vendor ID: 0x{0:X04}, product ID: 0x{1:X04}", vid, pid));
            logger.LogDebug("DFU file comment: " + comment);

            // Check that the DFU file is the right DFU file for the device
            if (VendorId.Fenlario.Value != vid || fwUpdateModePid != pid)  // Handles unknown product IDs for firmware update
            {
                preconditionStatus = PreconditionStatusCode.FirmwareFileDeviceMismatch;
                return false;
            }

            // Comment with firmware version is optionally the first part of the comment with Lauterbrunnen files
            string[] words = comment.Split(' ');
            // The comment must start with "1 " and its second word must parse as a version, e.g.
            // "1 2.3.4 ...".
            if (!comment.StartsWith("1 ") || words.Length < 2)
            {
                preconditionStatus = PreconditionStatusCode.FirmwareInvalidVersionFormat;
                return false;
            }

            try
            {
                FirmwareFileVersion = FirmwareVersion.From(new Version(words[1]));
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.FirmwareInvalidVersionNumber;
                return false;
            }
            return true;
        }

        private void OnGnpEventDataReceived(object sender, GnpInputEventArgs args)
        {
            if (args.Subcommand.Command != Command.FWU)
            {
                return;
            }

            // The handling runs on the work queue instead of on the device's event thread. The
            // transfer state can block in WaitOne while holding the lock, and the preload event
            // must still get through.
            Action action = () =>
            {
                if (args.Subcommand == FWUSubcommand.BC_OTA_FLASH_ERASE_DONE)
                {
                    logger.LogDebug("GNP_FWU_BC_OTA_FLASH_ERASE_DONE event received");
                    // The timeout is stopped before the state check, so a late erase-done event
                    // also cancels the timer.
                    timerFlashErasedEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    lock (stateTransitionHandlerLock)
                    {
                        if (currentState == UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED)
                        {
                            EnterState(UpdateState.WRITE_CRC_INFO_TO_DEVICE);
                        }
                    }
                }
                else if (args.Subcommand == FWUSubcommand.BC_OTA_WRITE_BLOCK_PRELOAD)
                {
                    // preloadEventReceived is an AutoResetEvent. One event releases exactly one
                    // wait, and an event that arrives before the wait starts is kept for it.
                    timerPreloadEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    logger.LogDebug("GNP_FWU_BC_OTA_WRITE_BLOCK_PRELOAD event received");
                    preloadEventReceived.Set();
                }
                else if (args.Subcommand == FWUSubcommand.BC_OTA_VERIFY_STATUS)
                {
                    timerTransferVerifiedEventTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    logger.LogDebug(String.Format("GNP_FWU_BC_OTA_VERIFY_STATUS event received - status = {0}", args.Data[0]));
                    lock (stateTransitionHandlerLock)
                    {
                        if (currentState == UpdateState.WAITING_FOR_VERIFY_STATUS)
                        {
                            // A status byte of 0 means the partition verified. Any other value
                            // fails the update. The event is assumed to carry at least one data
                            // byte.
                            if (args.Data[0] == 0)
                            {
                                EnterState(UpdateState.PARTITION_UPDATED);
                            }
                            else
                            {
                                EnterState(UpdateState.VERIFICATION_FAILED);
                            }
                        }
                    }
                }
            };
            workQueue.AddWork(action);
        }

        private bool StartUpdateOfNextPartition()
        {
            FirmwareFile nextFile = null;
            int partition = 0;

            if (buildVector != null)
            {
                // This branch condition must match the one in StartUpdate. Otherwise the files
                // counted into chunksTotal differ from the files sent.
                if (IsFirmwareUpToDateButDesiredLanguageIsWrong && buildVector.FirmwareFiles.Any(file => file.ContentId == ContentID.LanguagePack && file.Language?.Id == LanguageCode)) // Update language pack
                {
                    logger.LogDebug("CsrOtaFirmwareUpdater.StartUpdateOfNextPartition: Update language pack");
                    // Find next language pack file to update.
                    nextFile = buildVector.FirmwareFiles.FirstOrDefault(file =>
                        file.ContentId == ContentID.LanguagePack && file.Target.Id == TargetID.HeadsetDevice &&
                        file.Language?.Id == LanguageCode &&
                        (numberOfPartitionsToUpdate == 0 || !completedPartitions.Contains(file.Partition ?? -1)));
                }
                else // Update firmware
                {
                    logger.LogDebug("CsrOtaFirmwareUpdater.StartUpdateOfNextPartition: Update firmware");
                    // Find next firmware file to update.
                    nextFile = buildVector.FirmwareFiles.FirstOrDefault(file =>
                        (file.ContentId == ContentID.Application || file.ContentId == ContentID.LanguagePack) &&
                        file.Target.Id == TargetID.HeadsetDevice &&
                        (!buildVector.HasLanguageSpecificFirmwareFiles || file.Language?.Id == LanguageCode) &&
                        (numberOfPartitionsToUpdate == 0 || !completedPartitions.Contains(file.Partition ?? -1)));
                }

                // When a build vector is present and no file matches, the firmware file is
                // reported as corrupt. This includes the case where more partitions are expected
                // than there are matching files.
                if (nextFile == null)
                {
                    preconditionStatus = PreconditionStatusCode.FileCorrupt;
                    if (ProgressChanged != null)
                    {
                        ProgressChanged(0, FirmwareUpdateProgressStatus.Uninitialized, true, "Invalid firmware file");
                    }
                    Cleanup();
                    return false;
                }

                if (nextFile.Partition.HasValue)
                {
                    partition = nextFile.Partition.Value;
                    completedPartitions.Add(partition);
                }

                firmwareFile = nextFile.Filename;
            }

            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FileNotFound;
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.Uninitialized, true, "Firmware file not found");
                }
                Cleanup();
                return false;
            }

            dfuFileData = File.ReadAllBytes(firmwareFile);

            // The CRC and chunk count are per partition and are sent to the device in
            // WriteCrcInfoToDevice after the erase completes.
            crc = ChecksumCalculator.CalculateCrc(dfuFileData);
            partitionChunksDone = 0;
            partitionChunksTotal = (dfuFileData.Length + TRANSFER_CHUNK_SIZE - 1) / TRANSFER_CHUNK_SIZE;

            logger.LogDebug(String.Format("CsrUsbOtaFirmwareUpdater.StartUpdateOfNextPartition: Filename: {0}, size: {1}, partition: {2}, chunks to transfer: {3}, file CRC: {4:X}, preload count: {5}",
                firmwareFile, dfuFileData.Length, (nextFile != null && nextFile.Partition.HasValue) ? partition.ToString() :"N/A", partitionChunksTotal, crc, preloadCount));

            if (nextFile != null)
            {
                if (nextFile.Partition.HasValue)
                {
                    try
                    {
                        // The partition must be selected before BC_OTA_START so that the erase and
                        // write target it.
                        device.SendGnpWritePacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_SELECT_PARTITION, new Raw(new[] { (byte)partition }));
                    }
                    catch (Exception)
                    {
                        preconditionStatus = PreconditionStatusCode.RejectedBySubtarget;
                        if (ProgressChanged != null)
                        {
                            ProgressChanged(0, FirmwareUpdateProgressStatus.UpdateFailedRestartRequired, true, "Unable to select partition");
                        }
                        Cleanup();
                        return false;
                    }
                }
            }

            try
            {
                device.SendGnpWritePacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_START);
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.RejectedBySubtarget;
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.UpdateFailedRestartRequired, true, "Device is unable to start an update");
                }
                Cleanup();
                return false;
            }

            if (ProgressChanged != null)
            {
                // On the first partition this reports 0%. On later partitions it reports the share
                // already sent.
                ProgressChanged((PRELOAD_COUNT * chunksDone) / chunksTotal, FirmwareUpdateProgressStatus.Erasing, false, "Erasing flash");
            }
            // The erase timer is armed before entering the wait state. If the erase-done event
            // never arrives within 60 s, the tick forces ERROR regardless of the current state.
            timerFlashErasedEventTimeout.Change(FLASH_ERASED_EVENT_TIMEOUT_MS, Timeout.Infinite);
            // This runs synchronously so the state is already WAITING_FOR_FLASH_ERASE_COMPLETED
            // when an erase-done event is handled.
            EnterState(UpdateState.WAITING_FOR_FLASH_ERASE_COMPLETED);
            return true;
        }

        private void WriteCrcInfoToDevice()
        {
            // The layout is the CRC in 4 little-endian bytes, the partition chunk count in 2, and
            // the preload window in 2. The chunk count and preload count are cut to 16 bits here.
            Raw data = new Raw(new[]
            {
                (byte)(crc), (byte)(crc >> 8), (byte)(crc >> 16), (byte)(crc >> 24),
                (byte)(partitionChunksTotal), (byte)(partitionChunksTotal >> 8),
                (byte)(preloadCount), (byte)(preloadCount >> 8)
            });

            try
            {
                device.SendGnpWritePacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_WRITE_CRC, data);
                // The transfer begins on another thread so this call can return while still
                // holding stateTransitionHandlerLock. The transfer state then takes the lock
                // itself.
                EnterStateAsync(UpdateState.TRANSFERRING_DFU_FILE);
            }
            catch (Exception e)
            {
                logger.LogError(e, "FWU_BC_OTA_WRITE_CRC write exception");
                if (ProgressChanged != null)
                {
                    ProgressChanged(0, FirmwareUpdateProgressStatus.UpdateFailedRestartRequired, true, "Over-the-air update start failed");
                }
                EnterStateAsync(UpdateState.ERROR);
            }
        }

        private void TransferNextFileChunk()
        {
            // Chunk n starts at byte n*52; the last chunk is the remainder, e.g. a 120-byte image
            // sends 52, 52 and 16 bytes. A 4-byte header precedes the payload.
            int length = Math.Min(dfuFileData.Length - (partitionChunksDone * TRANSFER_CHUNK_SIZE), TRANSFER_CHUNK_SIZE);
            var data = new byte[length + 4];
            // The chunk index goes out little-endian in two bytes, e.g. chunk 300 is sent as 44,
            // 1. The device therefore only sees the chunk index modulo 65536.
            data[0] = (byte)(partitionChunksDone % (256));    // Chunk
            data[1] = (byte)(partitionChunksDone / (256));    // Chunk
            // The size fits in one byte because length never exceeds TRANSFER_CHUNK_SIZE (52).
            data[2] = (byte)length;    // Size
            data[3] = 0x00;    // Unused

            Array.Copy(dfuFileData, partitionChunksDone * TRANSFER_CHUNK_SIZE, data, 4, length);
            device.SendGnpEventPacket(otaTargetGnpAddress, FWUSubcommand.BC_OTA_WRITE_BLOCK, new Raw(data));
            // Both counters advance only after the send returns. If the send throws, the same
            // chunk is the next one built.
            partitionChunksDone++;
            chunksDone++;
        }

        #region Event handlers
        private void OnDeviceDetached(object sender, EventArgs eventArgs)
        {
            logger.LogDebug("CsrUsbOtaFirmwareUpdater: Dongle detached");
            // A detach while idle, including after a completed update, is only logged.
            if (currentState != UpdateState.IDLE)
            {
                EnterStateAsync(UpdateState.DEVICE_DISCONNECTED);
            }
        }
        #endregion

        /// <summary>
        /// This is idempotent: every resource is nulled after release, and any exception is
        /// swallowed. It may run from several threads, and cleanupLock serialises them.
        /// </summary>
        private void Cleanup()
        {
            logger.LogDebug("Cleanup() called");
            lock (cleanupLock)
            {
                try
                {
                    workQueue?.Stop();
                    workQueue = null;

                    timerFlashErasedEventTimeout?.Dispose();
                    timerFlashErasedEventTimeout = null;

                    timerTransferVerifiedEventTimeout?.Dispose();
                    timerTransferVerifiedEventTimeout = null;

                    timerPreloadEventTimeout?.Dispose();
                    timerPreloadEventTimeout = null;

                    if (device != null)
                    {
                        device.DeviceRemoved -= OnDeviceDetached;
                        device.GnpEventDataReceived -= OnGnpEventDataReceived;
                        // Nulling the device means any later transition that touches it fails, and
                        // that failure lands in ERROR.
                        device = null;
                    }

                    dfuFileData = null;

                    csrDfuApi?.Dispose();
                    csrDfuApi = null;

                    firmwareFile = null;

                    buildVector?.Delete();
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }

        #region State machine delegate
        private delegate void StateTransitionDelegate(UpdateState newState);
        #endregion

        private enum UpdateState
        {
            IDLE,
            WAITING_FOR_FLASH_ERASE_COMPLETED,
            WRITE_CRC_INFO_TO_DEVICE,
            TRANSFERRING_DFU_FILE,
            WAITING_FOR_VERIFY_STATUS,
            WAITING_FOR_PRELOAD_EVENT,
            VERIFICATION_FAILED,
            PARTITION_UPDATED,
            TRANSFER_COMPLETED,
            DEVICE_DISCONNECTED,
            ERROR
        }
    }
}
