/*
 * Drives the firmware update of one device from a build-vector file. InitializeAsync loads the
 * file, checks it against the device and stores a precondition status; StartUpdateAsync then picks
 * the first binary (a bootloader for a few listed product ids and device versions, otherwise the
 * main image) and starts the native update on a background task. Native progress callbacks are
 * queued on one work queue and handled under the dispose lock: they are forwarded as
 * ProgressChanged events, a Complete after the bootloader starts the main image, and a Complete
 * after the main image sends the reboot command. A one-shot timer guards each state, reporting an
 * error if an image update outlasts two minutes and reporting completion 30 seconds after the
 * reboot command. Dispose takes the same lock, so queued progress work and timer ticks that run
 * afterwards return at once.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;
using MxUvcFwuWrapper;

namespace CytaDor.DeviceApis.FirmwareUpdate.MxUvc
{
    /// <summary>
    /// Represents the current state of the update process.
    /// </summary>
    enum FwUpdateStates
    {
        Idle = 0,
        BootloaderImageUpdateInProgress,
        MainImageUpdateInProgress,
        Rebooting,
        UpdateComplete,
        Error
    }

    /// <summary>
    /// Updates the firmware on a single device.
    /// Not intended for parallel updates.
    /// </summary>
    public class MxUvcFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
    {
        /// <summary>
        /// Armed by UpdateSingleBinary; if the timer fires while an image update state is still
        /// current, a timeout error is reported.
        /// </summary>
        private const int UPDATE_IN_PROGRESS_TIMEOUT = 2 * 60 * 1000; //2 minutes
        /// <summary>
        /// Armed after the reboot command; when it elapses the update is reported as done, with no
        /// check that the device came back.
        /// </summary>
        private const int REBOOTING_TIMEOUT = 30 * 1000;  //30 seconds

        /// <summary>
        /// Serializes native progress callbacks so they are handled one at a time, in arrival
        /// order, off the native caller's thread.
        /// </summary>
        private readonly IProgressWorkQueue progressQueue;
        private readonly ILogger logger;

        private IDevice device;
        private string firmwareFile;
        private MxUvcFwUpdateApi mxUvcFwUpdateApi;
        /// <summary>
        /// Starts as Idle, the enum's zero value; no call in this class sets it back to Idle, so an
        /// instance can start only one update.
        /// </summary>
        private FwUpdateStates state;
        /// <summary>
        /// Created with no due time, so it stays idle until ChangeState arms it for a single
        /// firing.
        /// </summary>
        private Timer stateChangeDetectionTimer;
        /// <summary>
        /// Entered by Dispose, by queued progress work and by timer ticks, so none of them overlaps
        /// another and late work sees the disposed flag.
        /// </summary>
        private Lock disposeLock = new Lock();
        private bool disposed;
        /// <summary>
        /// Holds the default Ok until InitializeAsync assigns it.
        /// </summary>
        private PreconditionStatusCode preconditionStatus;

        public event FirmwareUpdateProgressHandler ProgressChanged;

        /// <inheritdoc cref="IFirmwareUpdater.FirmwareFileVersion"/>
        public FirmwareVersion FirmwareFileVersion { get; private set; }

        /// <inheritdoc cref="IFirmwareUpdater.DeviceFirmwareVersion"/>
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }

        public LanguageId LanguageCode { get; set; }
        public RegionId LanguagePackRegion { get; set; }
        public RegionId TunePackRegion { get; set; }

        /// <inheritdoc cref="IFirmwareUpdater.BuildVectorInfo"/>
        public FirmwareBuildVector BuildVectorInfo { get; private set; }

        /// <inheritdoc cref="IFirmwareUpdater.IsFirmwareUpToDate"/>
        public bool IsFirmwareUpToDate => DeviceFirmwareVersion == this.FirmwareFileVersion && this.SkipSubtargetUpdateIfUpToDate;

        /// <inheritdoc cref="IFirmwareUpdater.SkipSubtargetUpdateIfUpToDate"/>
        public bool SkipSubtargetUpdateIfUpToDate { get; set; } = false;

        /// <inheritdoc cref="IFirmwareUpdater.CreateLogFile"/>
        public bool CreateLogFile { get; set; } = false;

        /// <inheritdoc cref="IFirmwareUpdater.AllowNoDockedHeadset"/>
        public bool AllowNoDockedHeadset { get; set; } = false;

        /// <summary>
        /// Gets the status for the most recent precondition check. If a  call to 
        /// <see cref="InitializeAsync"/> has not been completed, 
        /// <see cref="PreconditionStatusCode.Ok"/> is the default. If the is no update
        /// available, the call to <see cref="InitializeAsync"/> will Initialize, but the
        /// returned value will be <see cref="PreconditionStatusCode.SubTargetAlreadyUpToDate"/>
        /// and the update will not progress. To bypass this check, set the 
        /// <see cref="SkipSubtargetUpdateIfUpToDate"/> property to <see langword="false"/>.
        /// </summary>
        /// <returns></returns>
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // Example: InitializeAsync finds equal versions and stores SubTargetAlreadyUpToDate;
            // with SkipSubtargetUpdateIfUpToDate false this returns Ok and overwrites the stored
            // status, so setting the flag to true later does not restore it unless InitializeAsync
            // runs again.
            if ((preconditionStatus == PreconditionStatusCode.SubTargetAlreadyUpToDate) && !this.SkipSubtargetUpdateIfUpToDate)
            {
                // The Initialize precondition may have classified this as an already updated
                // subtarget; however, the application may have turned off the above check using
                // the SkipSubtargetUpdateIfUpToDate property, which means that we will not skip 
                // this update even if it is newer than the current device FW.
                preconditionStatus = PreconditionStatusCode.Ok;
            }
            return Task.FromResult(preconditionStatus);
        }

        /// <summary>
        /// The logger is not null-checked, unlike device and firmwareFile; the queue is created
        /// here but only started by StartUpdateAsync.
        /// </summary>
        internal MxUvcFirmwareUpdater(ILogger logger, IDevice device, string firmwareFile)
        {
            this.logger = logger;
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));

            stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);
            progressQueue = new ProgressWorkQueue(logger, "FwuProgressQueue");
        }

        /// <inheritdoc cref="IFirmwareUpdater.InitializeAsync"/>
        public async Task InitializeAsync()
        {
            // Each failed check stores a status and returns rather than throwing; the version
            // properties stay unset on these early returns.
            if (!File.Exists(this.firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
                return;
            }

            try
            {
                this.BuildVectorInfo = BuildVectorReader.Load(this.firmwareFile);

                // The default content id selects the main image, the same selector GetNextBinary
                // uses for the main image.
                if (!this.BuildVectorInfo.GetFiles(default(ContentID)).Any())
                {
                    // Caught just below and turned into ErrorLoadingFirmwareFile, like any load
                    // failure.
                    throw new Exception("Build vector does not contain main image");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "BuildVectorReader.Load exception.");
                preconditionStatus = PreconditionStatusCode.ErrorLoadingFirmwareFile;
                return;
            }

            try
            {
                // Support is checked against the device's firmware-update-mode product id, while
                // the update itself later passes the normal-mode product id.
                if (!this.BuildVectorInfo.IsUsbPidSupported(this.device.FirmwareUpdateModeProductId))
                {
                    preconditionStatus = PreconditionStatusCode.NoFirmwareImageAvailableForDevice;
                    return;
                }
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.ErrorReadingBVContentIdUsbPids;
                return;
            }
            
            this.FirmwareFileVersion = this.BuildVectorInfo.MainVersion;

            // Example: if the device reports the same version as the file's main version, the
            // status becomes SubTargetAlreadyUpToDate, which GetPreconditionStatusAsync may still
            // turn into Ok.
            this.DeviceFirmwareVersion = await this.device.GetFirmwareVersionAsync();
            preconditionStatus = DeviceFirmwareVersion == FirmwareFileVersion ? PreconditionStatusCode.SubTargetAlreadyUpToDate : PreconditionStatusCode.Ok;
        }

        /// <inheritdoc cref="IFirmwareUpdater.StartUpdateAsync"/>
        public async Task StartUpdateAsync()
        {
            try
            {
                // Only an Idle updater may start.
                if (this.state != FwUpdateStates.Idle)
                {
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.AlreadyUpdating);
                }

                // IsFirmwareUpToDate already requires the skip flag, so this throws only when
                // versions match and skipping is enabled; with the flag off an equal version is
                // flashed again.
                if (this.IsFirmwareUpToDate && this.SkipSubtargetUpdateIfUpToDate)
                {
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.SubTargetAlreadyUpToDate);
                }

                // Started before the native API gets its handler, so progress callbacks always
                // have a consumer.
                progressQueue.Start();

                this.mxUvcFwUpdateApi = new MxUvcFwUpdateApi();
                this.mxUvcFwUpdateApi.SetProgressHandler(this.MxUvcFwUpdateApiOnProgress);
                // The state is still Idle here, so GetNextBinary may choose the bootloader; the
                // device version is read again rather than taken from InitializeAsync.
                var firstFile = this.GetNextBinary(this.state, this.device.NormalModeProductId, await this.device.GetFirmwareVersionAsync());
                // Returns once the background task is started; completion and failure arrive only
                // through ProgressChanged.
                UpdateSingleBinary(firstFile);
            }
            catch (Exception)
            {
                // Any exception here, the precondition ones included, sets Error and is rethrown
                // to the caller.
                this.ChangeState(FwUpdateStates.Error);
                throw;
            }
        }

        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30);
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Cleanup runs under the lock, so it never interleaves with a progress item or a timer
            // tick.
            using (disposeLock.Enter())
            {
                // Repeated calls return here without repeating cleanup.
                if (disposed)
                    return;

                if (disposing)
                {
                    // Dispose managed resources.
                    try
                    {
                        logger.LogDebug("Cleanup() called");
                        // The timer is disposed first so no tick is raised during the rest of the
                        // cleanup.
                        stateChangeDetectionTimer?.Dispose();
                        // Stopping drops any progress work still queued.
                        progressQueue.Stop();
                        this.BuildVectorInfo?.Delete();
                        device = null;
                        firmwareFile = null;
                        if (mxUvcFwUpdateApi != null)
                        {
                            // The handler is detached before the native API is disposed so no
                            // callback reaches a half-released updater.
                            mxUvcFwUpdateApi.SetProgressHandler(null);
                            mxUvcFwUpdateApi.Dispose();
                            mxUvcFwUpdateApi = null;
                        }
                    }
                    catch (Exception e)
                    {
                        // Cleanup failures are logged only; disposed is still set below.
                        logger.LogError(e, $"Dispose() exception.");
                    }
                }

                disposed = true;
            }
            // Release unmanaged resources.
            // If disposing is false,
            // only the following code is executed.

            // Note disposing has been done.
            disposeLock.Dispose();
        }

        /// <summary>
        /// Only enqueues work; the handling runs later on the queue's consumer, one callback at a
        /// time.
        /// </summary>
        private void MxUvcFwUpdateApiOnProgress(Status status, int percent)
        {
            progressQueue.AddWork(async () =>
            {
                var failed = false;
                // Work queued before Dispose can run after it, so the disposed flag is checked
                // once the lock is held.
                using (disposeLock.Enter())
                {
                    if (disposed)
                        return;

                    logger.LogDebug($"MxUvcFwUpdateApiOnProgress received {status}, {percent}% done");
                    try
                    {
                        switch (status)
                        {
                            case Status.Idle:
                            case Status.ConnectingDevice:
                            case Status.Uploading:
                            case Status.ResettingDevice:
                                // These statuses pass the native percent and status name through
                                // as InProgress.
                                ProgressChanged?.Invoke(percent, FirmwareUpdateProgressStatus.InProgress, false, status.ToString());
                                break;
                            case Status.Complete:

                                // After the bootloader completes, GetNextBinary returns the main
                                // image because the state is no longer Idle.
                                if (this.state == FwUpdateStates.BootloaderImageUpdateInProgress)
                                {
                                    var fw = this.GetNextBinary(this.state, this.device.NormalModeProductId, this.DeviceFirmwareVersion);
                                    // UpdateSingleBinary moves the state to
                                    // MainImageUpdateInProgress and re-arms the two-minute timer.
                                    UpdateSingleBinary(fw);
                                }
                                else
                                {
                                    // RebootDeviceAsync reports its own exception before returning
                                    // false, so that case yields two error reports.
                                    if (!await RebootDeviceAsync())
                                    {
                                        ReportErrorProgressDuringUpdate("Could not initiate reboot after update.");
                                    }
                                }
                                break;
                            // The error is only reported after the lock is released; the state is
                            // not changed here.
                            case Status.Failed:
                            case Status.FatalError:
                            case Status.Cancelled:
                                // Reported below, once the lock is released: the caller may
                                // dispose this updater as soon as it learns of the failure.
                                failed = true;
                                break;
                            // Other statuses are ignored.
                            default:
                                break;
                        }
                    }
                    catch (Exception e)
                    {
                        // Exceptions from chaining or rebooting are reported as error progress.
                        ReportErrorProgressDuringUpdate($"MxUvcFwUpdateApiOnProgress exception", e);
                    }
                }

                // Example: a Failed callback sets failed inside the lock, the lock is released,
                // and then one error event is raised.
                if (failed)
                {
                    ReportErrorProgressDuringUpdate("Unexpected error during update.");
                }
            });
        }

        /// <summary>
        /// Runs once per arming of the timer, on a timer thread.
        /// </summary>
        private void StateChangeDetectionTimerTick(object timerState)
        {
            using (disposeLock.Enter())
            {
                if (disposed)
                    return;

                try
                {
                    logger.LogDebug($"StateChangeDetectionTimerTick called in FwUpdateState = {state}");
                    // Disarmed first so a slow handler cannot be overlapped by another firing.
                    stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    switch (this.state)
                    {
                        // Still in an image update when the timer fires means the native update
                        // did not finish within two minutes.
                        case (FwUpdateStates.BootloaderImageUpdateInProgress):
                        case (FwUpdateStates.MainImageUpdateInProgress):
                            this.ChangeState(FwUpdateStates.Error);
                            ReportErrorProgressDuringUpdate("Firmware update did not complete in time");
                            break;
                        // Reaching this means the reboot delay elapsed; completion is reported
                        // with 100 percent and the finished flag set.
                        case FwUpdateStates.Rebooting:
                            this.ChangeState(FwUpdateStates.UpdateComplete);
                            ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Done, true, "Device has rebooted. Update complete.");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // A failure while handling the tick also ends in Error.
                    this.ChangeState(FwUpdateStates.Error);
                    ReportErrorProgressDuringUpdate("Error during firmware update", e);
                }
            }
        }

        /// <summary>
        /// Picks two specific build vector files:
        /// If in IDLE state: Main image or selects the update path first to BootLoader and then updates that Main image. The intermediate state is set
        ///     to BootloaderImageUpdateInProgress.
        /// If in BootloaderImageUpdateInProgress state: Main image
        /// </summary>
        /// <param name="fwuState"></param>
        /// <param name="pid"></param>
        /// <param name="deviceFwVersion"></param>
        /// <returns></returns>
        private FirmwareFile GetNextBinary(FwUpdateStates fwuState, ProductId pid, FirmwareVersion deviceFwVersion)
        {
            //Main Image default state
            FirmwareFile nextUpdateBinary = BuildVectorInfo.GetFiles(default(ContentID)).FirstOrDefault();
            // Example: Idle state, product id 0x3021, device at 2.7.18 and a build vector with a
            // bootloader selects the bootloader; any other combination keeps the main image, which
            // is null if the build vector has none.
            if (fwuState == FwUpdateStates.Idle && IsBootloaderUpdateRequired(pid, deviceFwVersion))
            {
                //Bootloader
                nextUpdateBinary = BuildVectorInfo.GetBootloaders().FirstOrDefault(); ;
            }
            return nextUpdateBinary;

        }

        /// <summary>
        /// Returns true only when all three hold: the product id is one of the four listed, the
        /// device version equals one of the three listed, and the build vector contains at least
        /// one bootloader.
        /// </summary>
        private bool IsBootloaderUpdateRequired(ProductId pid, FirmwareVersion deviceFwVersion)
        {
            List<ProductId> skfBootloaderFixUpPids = new List<ProductId>()
            {
                new ProductId(0x3020),
                new ProductId(0x3021),
                new ProductId(0x3022),
                new ProductId(0x3023)
            };

            List<FirmwareVersion> firmwareVersions = new List<FirmwareVersion>()
            {
                new FirmwareVersion(2, 7, 17),
                new FirmwareVersion(2, 7, 18),
                new FirmwareVersion(2, 7, 19)
            };

            if (skfBootloaderFixUpPids.Any(p => p == pid) && BuildVectorInfo.GetBootloaders().Any() && firmwareVersions.Any(f => f == deviceFwVersion))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the state and arms the two-minute timer before the native call starts, so a call
        /// that never returns is still caught by the timer.
        /// </summary>
        private void UpdateSingleBinary(FirmwareFile firmwareFile)
        {
            logger.LogDebug($"Start firmware update of {firmwareFile.ContentId} for image file {firmwareFile.Filename}.");
            // Bootloader content sets BootloaderImageUpdateInProgress; any other content id counts
            // as the main image.
            ChangeState(firmwareFile.ContentId != ContentID.CID_BOOTLOADER ? FwUpdateStates.MainImageUpdateInProgress : FwUpdateStates.BootloaderImageUpdateInProgress, UPDATE_IN_PROGRESS_TIMEOUT);

            // Not awaited; the native call runs on its own task and its exceptions are caught
            // inside it.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The device is addressed by its normal-mode product id and serial number, and
                    // the image type follows the content id as in the state choice above.
                    if (!mxUvcFwUpdateApi.UpdateFirmware(device.NormalModeProductId.Value, device.DeviceInstanceId.SerialNumber.Value, firmwareFile.Filename, 
                        firmwareFile.ContentId != ContentID.CID_BOOTLOADER ? FirmwareImageType.MainImage : FirmwareImageType.BootloaderImage))
                    {
                        // UpdateFirmware returns false after it has reported Failed to the
                        // progress handler, which reports the error; the state changes to Error
                        // and the timer is stopped, so no timeout report follows.
                        ChangeState(FwUpdateStates.Error);
                    }
                }
                catch (Exception e)
                {
                    // The stack trace goes only to the log; the event carries just the message.
                    ReportErrorProgressDuringUpdate("Exception detected during firmware update.", e);
                }
            });
        }

        /// <summary>
        /// Acts only when the state really changes: a positive timeout re-arms the one-shot timer
        /// and zero disarms it, so ChangeState(Error) also stops the timer.
        /// </summary>
        private void ChangeState(FwUpdateStates newState, int nextStateChangeTimeOut = 0)
        {
            if (newState != state)
            {
                logger.LogDebug($"Changing state from {state} to {newState}");
                state = newState;

                if ((nextStateChangeTimeOut > 0))
                {
                    stateChangeDetectionTimer.Change(nextStateChangeTimeOut, Timeout.Infinite);
                }
                else
                {
                    stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Runs on the progress queue's consumer, so the one-second sleep holds back all queued
        /// progress work.
        /// </summary>
        private async Task<bool> RebootDeviceAsync()
        {
            try
            {
                Thread.Sleep(1000);
                logger.LogDebug("Sending reboot command");
                // After the command is written the state becomes Rebooting, and the timer then
                // reports completion.
                await device.WriteAsync(device.PrimaryGnpAddress, DEVICESubcommand.END_CONFIG_MODE);
                ChangeState(FwUpdateStates.Rebooting, REBOOTING_TIMEOUT);
                return true;
            }
            catch (Exception e)
            {
                // Any write failure is reported here and turned into a false result.
                ReportErrorProgressDuringUpdate("Could not reboot device", e);
            }

            return false;
        }

        /// <summary>
        /// Error events always carry 0 percent and the finished flag set.
        /// </summary>
        private void ReportErrorProgressDuringUpdate(string errorMessage, Exception e = null)
        {
            string exceptionDetails = e == null ? string.Empty : Environment.NewLine + e.StackTrace;
            logger.LogDebug($"{errorMessage} in FwUpdateState = {state}.{exceptionDetails}");
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.Error, true, errorMessage);
        }
    }
}
