/*
 * Drives a three-stage update of a device over HID: first a bootloader loader image, then a
 * bootloader image, then the application firmware. InitializeAsync validates the device PID and
 * the build vector, and resolves the three file names. StartUpdateAsync switches or detects the
 * device, then hands control to one-shot timers and to library callbacks. For each stage the chain
 * runs: driver poll, open-device retries, the device-present callback, the download start,
 * progress callbacks, boot to normal mode, and the reboot event. Stage and sub-state live in two
 * shared enum fields that the timer threads and the library callback threads both read and write.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;
using Timer=System.Threading.Timer;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    /// <inheritdoc />
    public class SitelBootloaderAndFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
    {
        /// <summary>
        /// Product IDs the device reports in firmware update mode; InitializeAsync accepts only a
        /// PID equal to one of these seven.
        /// </summary>
        private static readonly ProductId SAO_PAULO_DFU_PID = new ProductId(0x2300);
        private static readonly ProductId SANTOS_DFU_PID = new ProductId(0x2310);
        private static readonly ProductId SANTANA_BASIC_DFU_PID = new ProductId(0x2314);
        private static readonly ProductId SANTANA_ADVANCED_DFU_PID = new ProductId(0x2318);
        private static readonly ProductId DUBLIN_BASIC_DFU_PID = new ProductId(0x304);
        private static readonly ProductId DUBLIN_ADVANCED_DFU_PID = new ProductId(0x309);
        private static readonly ProductId MUNICH_CC_DFU_PID = new ProductId(0x2320);
        /// <summary>
        /// Raw PIDs a recoverable device may report; the recovery constructor maps each of these
        /// six to its matching update-mode PID above.
        /// </summary>
        private const int SAO_PAULO_LOADER_LOADER_USB_PRODUCT_ID = 0x2FD;
        private const int SANTOS_LOADER_LOADER_USB_PRODUCT_ID = 0x2FC;
        private const int SANTANA_BASIC_LOADER_LOADER_PID = 0x2FB;
        private const int SANTANA_ADVANCED_LOADER_LOADER_PID = 0x2FA;
        private const int DUBLIN_BASIC_LOADER_LOADER_USB_PRODUCT_ID = 0x2FE;
        private const int DUBLIN_ADVANCED_LOADER_LOADER_USB_PRODUCT_ID = 0x2FF;
        /// <summary>
        /// Set by the internal constructor, otherwise filled from the build vector in
        /// InitializeAsync; used when opening or detecting the device between the first and second
        /// downloads.
        /// </summary>
        private ProductId bootloaderLoaderPid;
        /// <summary>
        /// Hex file for the first download stage; StartUpdateAsync refuses to run unless this file
        /// and bootloaderHexFilename exist on disk.
        /// </summary>
        private string bootloaderLoaderHexFilename;
        private string bootloaderHexFilename;

        /// <summary>
        /// Request issued through device.ReadAsync before the device is switched to update mode;
        /// the three payload bytes are passed as they stand.
        /// </summary>
        private static readonly Subcommand DECT_TEST_PRODUCTION =
            Command.Get(0x10).GetSubcommand(3);

        /// <summary>
        /// Outer stage of the update; StartFirmwareUpdateTimerTick picks the file by this value,
        /// and the REBOOTED handling picks the next stage by it.
        /// </summary>
        private enum MainFlowState
        {
            IDLE,
            DETECTING_DEVICE_IN_UPDATE_MODE,
            OPENING_DEVICE_IN_UPDATE_MODE,
            DOWNLOADING_BOOTLOADER_LOADER,
            DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE,
            OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE,
            DOWNLOADING_BOOTLOADER,
            DOWNLOADING_FIRMWARE
        };

        // Internal state transitions from the SLCI internal state machine:
        private enum State
        {
            READY,
            STARTED,    
            CHECKING,
            ERASING,
            WRITING,
            VERIFYING,
            /// <summary>
            /// Set once verifying or checking reaches 100 %; EnterState then asks the device to
            /// boot normally and arms the reboot timeout.
            /// </summary>
            COMPLETED,
            /// <summary>
            /// Entered when the library reports STATUS_DEVICE_REBOOTED; EnterState immediately
            /// replaces it with DONE and advances the outer stage.
            /// </summary>
            REBOOTED,
            /// <summary>
            /// Sticky: once EnterState has stored FAILED, every later EnterState call returns
            /// without changing anything.
            /// </summary>
            FAILED,
            /// <summary>
            /// Resting state between stages; OnDeviceAbsent ignores removal while in it, because
            /// the device re-enumerates during reboots.
            /// </summary>
            DONE        
        };

        /// <summary>
        /// Receives debug traces of every state change and timer tick, plus the build vector load
        /// error.
        /// </summary>
        private readonly ILogger logger;
        /// <summary>
        /// Answers whether a vendor/PID pair is attached and whether a driver installation is still
        /// running; every polling timer relies on it.
        /// </summary>
        private readonly IUsbService usbService;

        /// <summary>
        /// Null in the recovery path, which makes StartUpdateAsync detect the device by PID instead
        /// of commanding it; OnDeviceAbsent and Dispose also clear it.
        /// </summary>
        private IDevice device;
        private string buildVectorFilename;
        private string firmwareFilename;
        private string currentTargetName;
        private string sitelLogFilename;

        /// <summary>
        /// Outcome of InitializeAsync; StartUpdateAsync throws with this code unless it is OK.
        /// </summary>
        private PreconditionStatusCode preconditionStatus;
        private FirmwareBuildVector buildVector;

        /// <summary>
        /// PID the device has in firmware update mode; it comes from the device, or from the
        /// recovery constructor's mapping.
        /// </summary>
        private ProductId fwUpdateModePid;

        /// <summary>
        /// Number of download stages, set to 3 in InitializeAsync; it is the divisor that scales
        /// one stage's write percent into the overall percent.
        /// </summary>
        private int totalDownloads;
        /// <summary>
        /// Overall percent reached before the current stage: 0, then 33 after the first reboot,
        /// then 66 after the second.
        /// </summary>
        private int overallProgress;
        /// <summary>
        /// Highest percent reported so far, kept so that reported progress never moves backwards
        /// within a run.
        /// </summary>
        private int lastProgressPercent;
        /// <summary>
        /// Counts failed detect or open attempts in the current opening sequence; 30 failures end
        /// the sequence.
        /// </summary>
        private int failedOpenDeviceAttempts;

        /// <summary>
        /// Outer stage, written only through EnterMainFlowState so that every change is logged.
        /// </summary>
        private MainFlowState currentMainFlowState = MainFlowState.IDLE;
        /// <summary>
        /// Stage to enter once the device-present callback arrives; set before each opening
        /// sequence.
        /// </summary>
        private MainFlowState nextDownloadState = MainFlowState.IDLE;
        /// <summary>
        /// Sub-state within a download. OnProgress writes it directly, and EnterState writes it
        /// through the FAILED guard.
        /// </summary>
        private State currentState = State.READY;

        /// <summary>
        /// Wrapper around the native update library; InitializeSitelFwuLibrary replaces it with a
        /// new instance before each stage, and it is nulled after the last stage or on Dispose.
        /// </summary>
        private SitelHidFwuWrapper.SitelHidFwUpdateApi sitelFwuApi;

        /// <summary>
        /// All six timers are created without a due time and are armed one shot at a time with
        /// Change(due, Infinite), so each tick has to re-arm itself if polling must continue.
        /// </summary>
        private Timer driverInstallationPollTimer;
        private Timer openDeviceRetryTimer;
        private Timer startFirmwareUpdateTimer;
        private Timer timerDevicePresentTimeout;
        private Timer timerRebootTimeout;
        private Timer timerDetectDevice;

        /// <summary>
        /// EnterStateAsync invokes EnterState through this delegate's BeginInvoke so that callbacks
        /// return before the transition runs.
        /// </summary>
        private delegate void StateTransitionDelegate(State newState);
        private StateTransitionDelegate stateTransitionHandler;

        /// <summary>
        /// Constructor for use when TargetProductID has been identified.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="usbService">USB service to retrieve USB device info.</param>
        /// <param name="device">Whole device when there exist communication.</param>
        /// <param name="buildVectorFilename">Path for buildvector.</param>
        public SitelBootloaderAndFirmwareUpdater(ILogger logger, IUsbService usbService, 
            IDevice device, string buildVectorFilename)
        {
            // With this constructor the bootloader PID and file names stay null, so
            // InitializeAsync takes all three from the build vector.
            this.logger = logger;
            this.usbService = usbService;
            this.device = device;
            this.buildVectorFilename = buildVectorFilename;
        }

        internal SitelBootloaderAndFirmwareUpdater(ILogger logger, IUsbService usbService,
            IDevice device, int bootloaderLoaderPid, string buildVectorFilename,
            string bootloaderLoaderHexFilename, string bootloaderHexFilename)
        {
            // Supplied PID and file names take precedence, because InitializeAsync applies the ??
            // fallbacks only when these fields are null.
            this.logger = logger;
            this.usbService = usbService;
            this.device = device;
            this.bootloaderLoaderPid = new ProductId(bootloaderLoaderPid);
            this.buildVectorFilename = buildVectorFilename;
            this.bootloaderLoaderHexFilename = bootloaderLoaderHexFilename;
            this.bootloaderHexFilename = bootloaderHexFilename;
        }

        /// <summary>
        /// Constructor for use when device is offline or in unexpected JBL mode.
        /// </summary>
        /// <param name="logger">Logger.</param>
        /// <param name="usbService">USB service to retrieve USB device info.</param>
        /// <param name="deviceToRecover">Device that needs to be set into FWU mode.</param>
        /// <param name="buildVectorFilename">Path for buildvector</param>
        internal SitelBootloaderAndFirmwareUpdater(ILogger logger, IUsbService usbService, 
            IRecoverableDevice deviceToRecover, string buildVectorFilename)
        {
            // No device object is kept, so StartUpdateAsync later detects the device by PID rather
            // than sending it commands.
            this.logger = logger;
            this.usbService = usbService;
            this.buildVectorFilename = buildVectorFilename;
            this.fwUpdateModePid = deviceToRecover.FirmwareUpdateModeProductId;
            
            //  Return DFU product Id, instead of current hard-coded Loader/Bootloader value from DLL
            switch (fwUpdateModePid.Value)
            {
                case SAO_PAULO_LOADER_LOADER_USB_PRODUCT_ID: fwUpdateModePid = SAO_PAULO_DFU_PID;
                    break;
                case SANTOS_LOADER_LOADER_USB_PRODUCT_ID: fwUpdateModePid = SANTOS_DFU_PID;
                    break;
                case SANTANA_BASIC_LOADER_LOADER_PID: fwUpdateModePid = SANTANA_BASIC_DFU_PID;
                    break;
                case SANTANA_ADVANCED_LOADER_LOADER_PID: fwUpdateModePid = SANTANA_ADVANCED_DFU_PID;
                    break;
                case DUBLIN_BASIC_LOADER_LOADER_USB_PRODUCT_ID: fwUpdateModePid = DUBLIN_BASIC_DFU_PID;
                    break;
                case DUBLIN_ADVANCED_LOADER_LOADER_USB_PRODUCT_ID: fwUpdateModePid = DUBLIN_ADVANCED_DFU_PID;
                    break;
            }
        }

        /// <inheritdoc />
        public event FirmwareUpdateProgressHandler? ProgressChanged;

        /// <inheritdoc />
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // Returns whatever InitializeAsync last stored; it performs no new check.
            return Task.FromResult(preconditionStatus);
        }

        /// <inheritdoc />
        public FirmwareVersion FirmwareFileVersion { get; private set; }

        /// <inheritdoc />
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }
        
        /// <inheritdoc />
        public LanguageId LanguageCode { get; set; }

        /// <inheritdoc />
        public RegionId LanguagePackRegion { get; set; }

        /// <inheritdoc />
        public RegionId TunePackRegion { get; set; }

        /// <inheritdoc />
        public FirmwareBuildVector? BuildVectorInfo => this.buildVector;

        /// <inheritdoc />
        public bool IsFirmwareUpToDate => false;
        
        /// <inheritdoc />
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        public bool CreateLogFile { get; set; }
        public bool AllowNoDockedHeadset { get; set; }

        /// <inheritdoc />
        public async Task StartUpdateAsync()
        {
            // A second call during a run, or after a run has started, throws here; InitializeAsync
            // resets both states to IDLE/READY, and Dispose nulls the build vector name.
            if (currentMainFlowState != MainFlowState.IDLE ||
                currentState != State.READY ||
                buildVectorFilename == null)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.CANNOT_INITIALIZE);
            }

            // Counters are reset before the precondition checks, so a rejected start still clears
            // the progress of a previous run.
            overallProgress = 0;
            lastProgressPercent = 0;
            failedOpenDeviceAttempts = 0;

            if (preconditionStatus != PreconditionStatusCode.OK)
            {
                throw new PreconditionNotSatisfiedException(preconditionStatus);
            }

            // File.Exists returns false for a null path, so this also rejects the case where
            // InitializeAsync never resolved the file names.
            if (!File.Exists(bootloaderLoaderHexFilename) || !File.Exists(bootloaderHexFilename))
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.FILE_NOT_FOUND);
            }

            EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE);
            // From here the state is no longer READY, so an exception further down leaves the
            // object unusable until InitializeAsync runs again.
            currentState = State.STARTED;

            sitelLogFilename = null;
            if (CreateLogFile)
            {
                // The log file name is handed to the native library in Init, which is why it must
                // be set before InitializeSitelFwuLibrary.
                string sitelLogFolder = Path.Combine(
                    Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Fenlario");
                if (!Directory.Exists(sitelLogFolder))
                {
                    Directory.CreateDirectory(sitelLogFolder);
                }
                this.sitelLogFilename = Path.Combine(sitelLogFolder, "SitelFwu");
            }
            
            // Creates the first library instance; its progress handler is attached here, while
            // present and absent handlers are attached later, when the device is opened.
            InitializeSitelFwuLibrary();

            startFirmwareUpdateTimer = new Timer(StartFirmwareUpdateTimerTick);
            timerDevicePresentTimeout = new Timer(TimerDevicePresentTimeoutTick);
            timerRebootTimeout = new Timer(TimerRebootTimeoutTick);
            openDeviceRetryTimer = new Timer(OpenDeviceRetryTimerTick);
            timerDetectDevice = new Timer(DetectDeviceTimerTick);
            driverInstallationPollTimer = new Timer(DriverInstallationPollTimerTick);

            // Without a device object, the PID currently on the bus decides where the sequence
            // starts: update mode starts at stage one, and bootloader loader mode skips straight
            // to stage two.
            if (device == null)
            {
                // Need to detect if we are in FWU mode or HID bootloader mode
                // to determine where in the sequence to start
                if (usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
                {
                    nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER_LOADER;
                    EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE);
                    // Waits one second before the first driver poll; the recovery path does not
                    // send any commands, so no longer wait is needed.
                    driverInstallationPollTimer.Change(1000, Timeout.Infinite);
                }
                else if (usbService.IsAttached(VendorId.Fenlario, bootloaderLoaderPid))
                {
                    nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER;
                    EnterMainFlowState(MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE);
                    driverInstallationPollTimer.Change(1000, Timeout.Infinite);
                }
                else
                {
                    throw new FirmwareUpdateFailedException("No compatible device found");
                }
            }
            else
            {
                try
                {
                    // Failure here aborts the start before the device is asked to change mode.
                    await device.ReadAsync(Address.BASE, DECT_TEST_PRODUCTION,
                        new Raw(new byte[] { 0x30, 0x00, 0x00 }));

                    logger.LogDebug("GNP_DECT_TEST_PRODUCTION.GN_TEST_BANDGAP.0.0 command sent to device");
                }
                catch (Exception e)
                {
                    throw new FirmwareUpdateFailedException("Bootloader update preparation command failed", e);
                }

                try
                {
                    await device.EnterFwUpdateModeAsync();

                    logger.LogDebug("Command ENTER_FIRMWARE_UPDATE_MODE sent to device");
                }
                catch (Exception)
                {
                    throw new FirmwareUpdateFailedException("Enter firmware update mode command failed");
                }

                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                    "Switching device to firmware update mode");

                // The device is expected to re-enumerate with fwUpdateModePid; the present
                // callback will then start stage one.
                nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER_LOADER;

                // Five-second delay gives the device time to drop off the bus and come back in
                // update mode before polling begins.
                driverInstallationPollTimer.Change(5000, Timeout.Infinite);
            }
        }

        /// <inheritdoc />
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30.0);
        }

        /// <inheritdoc />
        public async Task InitializeAsync()
        {
            // The delegate is created here, so InitializeAsync must run before any library
            // callback can call EnterStateAsync.
            this.stateTransitionHandler = new StateTransitionDelegate(this.EnterState);
                
            EnterMainFlowState(MainFlowState.IDLE);
            currentState = State.READY;
            // Three stages, so each stage contributes a third of the overall percent.
            totalDownloads = 3;

            if (!File.Exists(buildVectorFilename))
            {
                preconditionStatus = PreconditionStatusCode.FILE_NOT_FOUND;
                return;
            }

            if (device != null)
            {
                // For normal direct device flow
                try
                {
                    // Reading the PID may talk to the device, so any exception is turned into
                    // FWU_PID_READ_FAILED instead of being thrown.
                    fwUpdateModePid = device.FirmwareUpdateModeProductId;
                }
                catch (Exception)
                {
                    preconditionStatus = PreconditionStatusCode.FWU_PID_READ_FAILED;
                    return;
                }
            }

            //  Now check PID, where incoming pid can be value from WebUSB, or value from DLL
            if (fwUpdateModePid != SAO_PAULO_DFU_PID &&
                fwUpdateModePid != SANTOS_DFU_PID &&
                fwUpdateModePid != SANTANA_BASIC_DFU_PID &&
                fwUpdateModePid != SANTANA_ADVANCED_DFU_PID &&
                fwUpdateModePid != DUBLIN_BASIC_DFU_PID &&
                fwUpdateModePid != DUBLIN_ADVANCED_DFU_PID &&
                fwUpdateModePid != MUNICH_CC_DFU_PID)
            {
                preconditionStatus = PreconditionStatusCode.DEVICE_NOT_SUPPORTED;
                return;
            }
            
            try
            {
                buildVector = BuildVectorReader.Load(buildVectorFilename);
            }
            catch (Exception e)
            {
                logger.LogError(e, "BuildVectorReader.Load exception.");
                preconditionStatus = PreconditionStatusCode.INVALID_FILE_FORMAT;
                return;
            }

            // Second check: the PID must be one this class handles and also one the build vector
            // declares.
            if (!buildVector.IsUsbPidSupported(fwUpdateModePid))
            {
                preconditionStatus = PreconditionStatusCode.DEVICE_NOT_SUPPORTED;
                return;
            }

            FirmwareFileVersion = buildVector.MainVersion;

            if (device != null)
            {
                // Only available when a device object exists; in the recovery path
                // DeviceFirmwareVersion keeps its default.
                DeviceFirmwareVersion = await device.GetFirmwareVersionAsync();
            }

            try
            {
                firmwareFilename = buildVector.FindFirmwareFile(TargetID.APPLICATION).Filename;
            }
            catch (Exception)
            {
                preconditionStatus = PreconditionStatusCode.INVALID_FILE_FORMAT;
                return;
            }

            // Set before the bootloader files are resolved. If the build vector lists no
            // bootloader loader or bootloader, First throws from this method while the status
            // already reads OK.
            preconditionStatus = PreconditionStatusCode.OK;

            // Example: with no constructor override and no bootloader loader PID in the build
            // vector, the PID becomes 0.
            bootloaderLoaderPid = this.bootloaderLoaderPid ?? new ProductId(BuildVectorInfo.BootloaderLoaderPid ?? 0);
            bootloaderLoaderHexFilename =
                bootloaderLoaderHexFilename ?? this.BuildVectorInfo.GetBootloaderLoaders().First().Filename;
            bootloaderHexFilename = bootloaderHexFilename ?? this.BuildVectorInfo.GetBootloaders().First().Filename;
        }

        private void InitializeSitelFwuLibrary()
        {
            // Any previous instance is closed and cleaned up first, so each stage starts with a
            // fresh library state and exactly one instance open.
            if (sitelFwuApi != null)
            {
                sitelFwuApi.CloseDevice();
                sitelFwuApi.Cleanup();
                sitelFwuApi = null;
            }

            sitelFwuApi = new SitelHidFwuWrapper.SitelHidFwUpdateApi();
            sitelFwuApi.Init(sitelLogFilename);
            // Only the progress handler is attached here; OpenDeviceRetryTimerTick attaches
            // present and absent handlers once the first attempt of an opening sequence runs.
            sitelFwuApi.SetProgressHandler(OnProgress);
        }

        // Direct transitions from the callbacks are not recommended by 
        // the SLCI because this may cause race-conditions and exceptions.
        private void OnDevicePresent(bool headsetPresent)
        {
            // Stop device open timeout
            timerDevicePresentTimeout.Change(Timeout.Infinite, Timeout.Infinite);
            // Detaches itself so that the stage is started once, even if the library reports
            // presence again.
            sitelFwuApi.SetDevicePresentHandler(null);

            logger.LogDebug($"OnDevicePresent, headsetPresent = {headsetPresent}");

            ProgressChanged?.Invoke(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                "Device detected in firmware update mode");

            // The opening stage becomes the download stage chosen earlier;
            // StartFirmwareUpdateTimerTick reads it a second later to pick the file, rather than
            // starting from inside the callback.
            EnterMainFlowState(nextDownloadState);
            this.startFirmwareUpdateTimer.Change(1000, Timeout.Infinite);
        }

        private void OnDeviceAbsent()
        {
            logger.LogDebug($"OnDeviceAbsent callback from SitelHidFwu DLL. currentState: {currentState}");
            // Removal is treated as a failure only while a download is active; in READY,
            // COMPLETED, REBOOTED or DONE it is only logged.
            if (currentState == State.STARTED ||
                currentState == State.CHECKING ||
                currentState == State.ERASING ||
                currentState == State.WRITING ||
                currentState == State.VERIFYING)
            {
                device = null;
                // Cancels a pending download start so nothing is sent to a removed device.
                startFirmwareUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);

                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERRUPTED, true, "Device removed");

                EnterStateAsync(State.FAILED);
            }
        }
        
        private void EnterMainFlowState(MainFlowState newState)
        {
            logger.LogDebug($"Entering main flow state: {newState}");
            currentMainFlowState = newState;
        }
        
        private void EnterStateAsync(State newState)
        {
            // Runs EnterState on another thread, so state changes may complete after the caller
            // has returned, and concurrently with other callbacks.
            this.stateTransitionHandler.BeginInvoke(newState, null, null);
        }

        private void EnterState(State newState)
        {
            logger.LogDebug($"Entering state: {newState}");

            // The check comes before the assignment, so the FAILED transition itself is stored,
            // and every transition after it is dropped.
            if (currentState == State.FAILED)
            {
                return;
            }

            currentState = newState;
            switch (newState)
            {
                case State.COMPLETED:
                    logger.LogDebug("Calling BootNormal");
                    ProgressChanged?.Invoke(lastProgressPercent, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                        "Returning device to normal mode");
                    // Avoid spurious removed-event since device removal is expected:
                    this.sitelFwuApi.SetDeviceAbsentHandler(null);
                    // Blocks the invoking thread for one second before BootNormal.
                    System.Threading.Thread.Sleep(1000);
                    this.sitelFwuApi.BootNormal();
                    logger.LogDebug($"Starting {nameof(timerRebootTimeout)} - will fire after 20 seconds"
                                    + " if device has not rebooted");
                    // Start timeout waiting for event indicating that device has rebooted
                    timerRebootTimeout.Change(20000, Timeout.Infinite);
                    break;

                case State.REBOOTED:
                    // DONE is stored before the stage switch, so device removal during the
                    // following re-enumeration does not trigger FAILED.
                    currentState = State.DONE;
                    switch (currentMainFlowState)
                    {
                        case MainFlowState.DOWNLOADING_BOOTLOADER_LOADER:
                            nextDownloadState = MainFlowState.DOWNLOADING_BOOTLOADER;
                            // Stage one done: a new library instance is made for the bootloader
                            // stage. Detection polls every three seconds for the bootloader loader
                            // PID, with a two-minute overall timeout.
                            InitializeSitelFwuLibrary();
                            EnterMainFlowState(MainFlowState.DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE);
                            timerDetectDevice.Change(3000, Timeout.Infinite);
                            timerDevicePresentTimeout.Change(120000, Timeout.Infinite);
                            this.overallProgress = 33;
                            this.lastProgressPercent = 33;
                            break;

                        case MainFlowState.DOWNLOADING_BOOTLOADER:
                            // Stage two done: the device should come back with the update-mode
                            // PID, and the firmware image follows.
                            nextDownloadState = MainFlowState.DOWNLOADING_FIRMWARE;
                            InitializeSitelFwuLibrary();
                            EnterMainFlowState(MainFlowState.DETECTING_DEVICE_IN_UPDATE_MODE);
                            timerDetectDevice.Change(3000, Timeout.Infinite);
                            timerDevicePresentTimeout.Change(120000, Timeout.Infinite);
                            this.overallProgress = 66;
                            this.lastProgressPercent = 66;
                            break;

                        case MainFlowState.DOWNLOADING_FIRMWARE:
                            // Last stage: handlers are detached before the library is closed, so
                            // no callback runs against the released instance.
                            this.sitelFwuApi.SetDevicePresentHandler(null);
                            this.sitelFwuApi.SetDeviceAbsentHandler(null);
                            this.sitelFwuApi.SetProgressHandler(null);
                            this.sitelFwuApi.CloseDevice();
                            this.sitelFwuApi.Cleanup();
                            this.sitelFwuApi = null;

                            ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.COMPLETED, true, "Update completed");
                            break;
                    }

                    break;
            }
        }

        /// <summary>
        /// Called by the native library. Checking and verifying reaching 100 lead to COMPLETED, the
        /// reboot status leads to REBOOTED, and error statuses lead to FAILED; all three go through
        /// EnterStateAsync.
        /// </summary>
        private void OnProgress(SitelHidFwuWrapper.Status status, int percent)
        {
            logger.LogDebug($"OnProgress: status: {status}, percent: {percent}");

            switch (status)
            {
                case SitelHidFwuWrapper.Status.STATUS_CHECKING_FIRMWARE:
                    // Repeated status reports are collapsed: the message goes out only on entering
                    // the sub-state, and the percent stays at the last value.
                    if (currentState != State.CHECKING)
                    {
                        currentState = State.CHECKING;

                        ProgressChanged?.Invoke(lastProgressPercent, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                            "Checking existing firmware");
                    }

                    // Checking reaching 100 also ends the stage through COMPLETED, the same way
                    // verifying does.
                    if (percent == 100)
                    {
                        EnterStateAsync(State.COMPLETED);
                    }

                    break;

                case SitelHidFwuWrapper.Status.STATUS_ERASING:
                    if (currentState != State.ERASING)
                    {
                        currentState = State.ERASING;

                        ProgressChanged?.Invoke(lastProgressPercent, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                            "Erasing existing firmware");
                    }

                    break;

                case SitelHidFwuWrapper.Status.STATUS_WRITING:
                    currentState = State.WRITING;

                    if (ProgressChanged != null)
                    {
                        // Integer maths. Example: in stage two (overallProgress 33), percent 60
                        // gives 33 + 60/3 = 53. At percent 100 in stage one it gives 0 + 33 = 33.
                        // Math.Max keeps the value from dropping below lastProgressPercent.
                        var progress = Math.Max(lastProgressPercent, overallProgress + (percent / totalDownloads));
                        lastProgressPercent = progress;
                        ProgressChanged.Invoke(progress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Writing " + currentTargetName);
                    }

                    break;

                case SitelHidFwuWrapper.Status.STATUS_VERIFYING:
                    if (currentState != State.VERIFYING)
                    {
                        currentState = State.VERIFYING;

                        ProgressChanged?.Invoke(lastProgressPercent, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                            "Verifying " + currentTargetName);
                    }

                    if (percent == 100)
                    {
                        EnterStateAsync(State.COMPLETED);
                    }

                    break;

                case SitelHidFwuWrapper.Status.STATUS_DEVICE_REBOOTED:
                    // Stop timeout waiting for event
                    timerRebootTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    EnterStateAsync(State.REBOOTED);
                    break;

                // These Status codes indicate problems downloading the firmware
                case SitelHidFwuWrapper.Status.STATUS_OPEN_FILE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_FILE_FORMAT_ERROR:
                case SitelHidFwuWrapper.Status.STATUS_CHECK_FIRMWARE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_ERASE_PAGE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_WRITE_PAGE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_VERIFY_PAGE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_FIRMWARE_INCOMPATIBLE:

                    // Reports the library status name as the failure text, then moves to FAILED,
                    // which blocks any further transitions.
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true, status.ToString());

                    EnterStateAsync(State.FAILED);
                    break;

                // These statuses are only logged and change no state.
                case SitelHidFwuWrapper.Status.STATUS_OK:
                case SitelHidFwuWrapper.Status.STATUS_REBOOTED:
                case SitelHidFwuWrapper.Status.STATUS_OPEN_DEVICE_FAILED:
                case SitelHidFwuWrapper.Status.STATUS_XML_FORMAT_ERROR:
                case SitelHidFwuWrapper.Status.STATUS_NO_COMPATIBLE_TARGETS:
                case SitelHidFwuWrapper.Status.STATUS_NOT_INITIALIZED:
                    break;

                // Any status not listed above is treated as a failure, in the same way as the
                // explicit error statuses.
                default:

                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true, status.ToString());

                    EnterStateAsync(State.FAILED);
                    break;
            }
        }

        /// <summary>
        /// Polls every five seconds until no driver installation is running, then starts a new
        /// opening sequence one second later with the attempt counter reset to zero.
        /// </summary>
        private void DriverInstallationPollTimerTick(object state)
        {
            logger.LogDebug($"DriverInstallationPollTimerTick called");

            if (!usbService.IsDriverInstallationInProgress())
            {
                ProgressChanged?.Invoke(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                    "Detecting device in firmware update mode");
                this.failedOpenDeviceAttempts = 0;
                openDeviceRetryTimer.Change(1000, Timeout.Infinite);
            }
            else
            {
                ProgressChanged?.Invoke(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                    "Loading firmware update driver");

                driverInstallationPollTimer.Change(5000, Timeout.Infinite);
            }
        }

        private void OpenDeviceRetryTimerTick(object state)
        {
            logger.LogDebug($"OpenDeviceRetryTimerTick called");

            // Attempt counter zero marks the first tick of an opening sequence. Because each stage
            // has a fresh library instance, the handlers are attached again for each stage.
            if (failedOpenDeviceAttempts == 0)
            {
                // Will only be called once
                sitelFwuApi.SetDevicePresentHandler(OnDevicePresent);
                sitelFwuApi.SetDeviceAbsentHandler(OnDeviceAbsent);
            }

            // In the bootloader loader opening stage the loader PID is used; in every other stage
            // the update-mode PID is used.
            var pid = currentMainFlowState == MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE
                    ? bootloaderLoaderPid
                    : fwUpdateModePid;

            if (!usbService.IsAttached(VendorId.Fenlario, pid))
            {
                // Up to 30 ticks, four seconds apart, about two minutes, are spent waiting for the
                // PID to appear. After that, FAILED is reported and polling stops, but no state
                // transition is made.
                if (++failedOpenDeviceAttempts < 30)
                {
                    logger.LogDebug($"Detecting device in update mode " +
                                     $"(iteration {failedOpenDeviceAttempts} of 30)");

                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                        "Opening device in firmware update mode");

                    openDeviceRetryTimer.Change(4000, Timeout.Infinite);
                }
                else
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true,
                        "Max. device open retries reached");
                }
                return;
            }
            
            if (!sitelFwuApi.OpenDevice(VendorId.Fenlario.Value, pid.Value))
            {
                // A failed open is retried only while the device is still attached; if it is gone,
                // the run is reported as interrupted.
                if (!usbService.IsAttached(VendorId.Fenlario, pid))
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERRUPTED, true, "Device removed");
                    return;
                }

                if (++failedOpenDeviceAttempts < 30)
                {
                    logger.LogDebug($"OpenDevice failed in attempt {failedOpenDeviceAttempts} " +
                                     $"of 30");

                    ProgressChanged?.Invoke(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                        "Opening device in firmware update mode");

                    openDeviceRetryTimer.Change(4000, Timeout.Infinite);
                }
                else
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true,
                        "Max. device open retries reached");
                }
                return;
            }

            // The OnDevicePresent-callback referred to the SLCI implies that the device is successfully opened
            logger.LogDebug($"OpenDevice() succeeded - now waiting for DevicePresent callback, " +
                $"{nameof(timerDevicePresentTimeout)} is started.");
            // Success is signalled by OnDevicePresent; this timeout reports failure if that
            // callback does not arrive within two minutes.
            timerDevicePresentTimeout.Change(120000, Timeout.Infinite);
        }

        private void StartFirmwareUpdateTimerTick(object state)
        {
            logger.LogDebug($"{nameof(StartFirmwareUpdateTimerTick)} called");
            // Stays empty if the outer stage is not one of the three download stages, and in that
            // case the empty name is passed to the library.
            var filename = string.Empty;

            // The library may already have been released by Dispose or by the last stage's
            // cleanup, so the tick then does nothing.
            if (sitelFwuApi == null)
            {
                return;
            }

            switch (currentMainFlowState)
            {
                case MainFlowState.DOWNLOADING_BOOTLOADER_LOADER:
                    currentTargetName = "bootloader loader";
                    filename = bootloaderLoaderHexFilename;
                    break;

                case MainFlowState.DOWNLOADING_BOOTLOADER:
                    currentTargetName = "bootloader";
                    filename = bootloaderHexFilename;
                    break;

                case MainFlowState.DOWNLOADING_FIRMWARE:
                    currentTargetName = "firmware";
                    filename = firmwareFilename;
                    break;
            }

            if (sitelFwuApi == null)
            {
                return;
            }

            // A false return means the download never started, so the stage fails at once instead
            // of waiting for progress callbacks.
            if (!sitelFwuApi.FirmwareUpdate(SitelHidFwuWrapper.Target.TARGET_CODE_TBC, filename))
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true,
                    "Start firmware update failed");
                EnterStateAsync(State.FAILED);
                return;
            }
            
            ProgressChanged?.Invoke(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false,
                "Downloading " + currentTargetName);
        }

        private void TimerDevicePresentTimeoutTick(object state)
        {
            logger.LogDebug($"TimerDevicePresentTimeoutTick called");
            // Reports the failure only; the states are left unchanged, and no timer is re-armed.
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.FAILED, true, 
                "Unable to detect device in firmware update mode");
        }

        private void TimerRebootTimeoutTick(object state)
        {
            logger.LogDebug($"TimerRebootTimeoutTick called");
            // While a driver is still installing, the reboot timeout is extended in five-second
            // steps rather than reported as a failure.
            if (usbService.IsDriverInstallationInProgress())
            {
                timerRebootTimeout.Change(5000, Timeout.Infinite);
            }
            else
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.REBOOT_FAILED, true, 
                    "Device did not reboot to normal mode");
            }
        }

        /// <summary>
        /// Runs only in the two DETECTING stages; in any other stage expectedPid stays null and the
        /// tick does nothing.
        /// </summary>
        private void DetectDeviceTimerTick(object state)
        {
            logger.LogDebug($"DetectDeviceTimerTick called");

            ProductId expectedPid = null;
            MainFlowState expectedState = MainFlowState.IDLE;

            switch (currentMainFlowState)
            {
                case MainFlowState.DETECTING_DEVICE_IN_UPDATE_MODE:
                    expectedPid = fwUpdateModePid;
                    expectedState = MainFlowState.OPENING_DEVICE_IN_UPDATE_MODE;
                    break;

                case MainFlowState.DETECTING_DEVICE_IN_BOOTLOADER_LOADER_MODE:
                    expectedPid = bootloaderLoaderPid;
                    expectedState = MainFlowState.OPENING_DEVICE_IN_BOOTLOADER_LOADER_MODE;
                    break;
            }

            if (expectedPid != null)
            {
                if (usbService.IsAttached(VendorId.Fenlario, expectedPid))
                {
                    // Detection succeeded, so the two-minute timeout is stopped and the opening
                    // sequence begins after a half-second driver poll.
                    timerDevicePresentTimeout.Change(Timeout.Infinite, Timeout.Infinite);
                    logger.LogDebug($"Device detected with PID 0x{expectedPid}, next state: {expectedState}");
                    EnterMainFlowState(expectedState);
                    driverInstallationPollTimer.Change(500, Timeout.Infinite);
                }
                else
                {
                    // Not attached yet: the next check runs in three seconds, while
                    // timerDevicePresentTimeout, armed when the stage was entered, bounds the
                    // total wait.
                    timerDetectDevice.Change(3000, Timeout.Infinite);
                }
            }
        }

        /// <inheritdoc />
        public bool OnDeviceAttachedAfterUpdate(IDevice device)
        {
            // Always accepts the reattached device.
            return true;
        }

        /// <inheritdoc />
        [SuppressMessage("ReSharper", "UseNullPropagation")]
        public void Dispose()
        {
            logger.LogDebug("Cleanup() called");

            // Timers are disposed before the library is released, so no later tick reaches a null
            // sitelFwuApi through the paths that lack a null check.
            driverInstallationPollTimer?.Dispose();
            driverInstallationPollTimer = null;

            openDeviceRetryTimer?.Dispose();
            openDeviceRetryTimer = null;

            startFirmwareUpdateTimer?.Dispose();
            startFirmwareUpdateTimer = null;

            timerDevicePresentTimeout?.Dispose();
            timerDevicePresentTimeout = null;

            timerRebootTimeout?.Dispose();
            timerRebootTimeout = null;

            timerDetectDevice?.Dispose();
            timerDetectDevice = null;

            device = null;
            // Nulling the build vector path makes a later StartUpdateAsync throw
            // CANNOT_INITIALIZE.
            buildVectorFilename = null;
            firmwareFilename = null;

            if (sitelFwuApi != null)
            {
                // Handlers are detached before closing the device, the same order as at the end of
                // the last stage.
                sitelFwuApi.SetDevicePresentHandler(null);
                sitelFwuApi.SetDeviceAbsentHandler(null);
                sitelFwuApi.SetProgressHandler(null);
                sitelFwuApi.CloseDevice();
                sitelFwuApi.Cleanup();
                sitelFwuApi = null;
            }

            // Calls Delete on the loaded build vector, if one was loaded.
            buildVector?.Delete();
        }
    }
}
