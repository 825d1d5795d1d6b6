using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    public class SitelFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
    {
        /// <summary>
        /// Firmware update state.
        /// </summary>
        private enum State
        {
            /// <summary>
            /// The ready
            /// </summary>
            READY,
            /// <summary>
            /// The started
            /// </summary>
            STARTED,

            /// <summary>
            /// The checking
            /// </summary>
            CHECKING,

            /// <summary>
            /// The erasing
            /// </summary>
            ERASING,

            /// <summary>
            /// The writing
            /// </summary>
            WRITING,

            /// <summary>
            /// The verifying
            /// </summary>
            VERIFYING,

            /// <summary>
            /// The completed
            /// </summary>
            COMPLETED,

            /// <summary>
            /// The device is booted in normal mode
            /// </summary>
            REBOOTED,

            /// <summary>
            /// Retry the update
            /// </summary>
            RETRY,

            /// <summary>
            /// The failed
            /// </summary>
            FAILED,

            /// <summary>
            /// The done
            /// </summary>
            DONE
        };

        /// <summary>
        /// DFU-mode product IDs compared with fwUpdateModePid.Value in the switches of
        /// InitializeAsync, StartUpdateAsync and EnterState. A PID not listed here can still be
        /// updated when the build vector holds only headset firmware or when
        /// Helpers.IsBuildVectorValidForGenericUpdate accepts the vector.
        /// </summary>
        private const int DOLPHIN_BASIC_DFU_PID = 0x1020;
        private const int DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID = 0x1040;
        private const int SCORPIO_DFU_PID = 0x1015;
        private const int MARVIN_GARDENS_DFU_PID = 0x101A;
        private const int CHIBA_DFU_PID = 0x1050;
        private const int MANILA_DFU_PID = 0x1036;
        /// <summary>
        /// Upper bound for retryCount in OnDeviceAbsent and OnProgress. At 0, the check
        /// ++retryCount &lt;= MAX_RETRIES compares 1 &lt;= 0 on its first use, so both paths report
        /// failure instead of arming updateRetryTimer.
        /// </summary>
        private const int MAX_RETRIES = 0;

        private const int SLAVE_UPDATING = 1;

        /// <summary>
        /// Compared with the first data byte of an ATTACH_EVENT packet in
        /// OnGnProtocolEventPacketReceived.
        /// </summary>
        private const int GNP_IDENT_TYPE_DESKSTAND = 2;
        private const int CONTROLLER_GNP_ADDRESS = 3;

        private const int REGION_EMEA = 0;

        private readonly ILogger logger;
        /// <summary>
        /// Its IsAttached and IsDriverInstallationInProgress answers gate each step of opening the
        /// device in update mode, and they also gate the reboot timeout.
        /// </summary>
        private readonly IUsbService usbService;
        /// <summary>
        /// Used only when a secondary image update is pending, to watch for the device returning in
        /// normal mode after BootNormal.
        /// </summary>
        private readonly IUsbDeviceScannerFactory deviceScannerFactory;
        /// <summary>
        /// Consulted only when device is null, to decide whether a newly attached HID device
        /// belongs to fwUpdateModePid.
        /// </summary>
        private readonly IDeviceFwuInfoRepository fwuInfoRepository;

        /// <summary>
        /// Null when built from an IRecoverableDevice, and set to null again when the device
        /// disappears mid-update or on Dispose. While it is null, InitializeAsync queries nothing
        /// from the device and OnFenlarioUsbHidDeviceAdded matches new devices through the
        /// repository.
        /// </summary>
        private IDevice device;
        /// <summary>
        /// Path of the build vector file that InitializeAsync loads with BuildVectorReader.Load.
        /// </summary>
        private string firmwareFile;

        private string currentTargetName;
        /// <summary>
        /// Outcome shared by InitializeAsync, GetPreconditionStatusAsync, the two region setters
        /// and StartUpdateAsync. Each of them reads and may overwrite it, so the last writer
        /// decides what StartUpdateAsync accepts.
        /// </summary>
        private PreconditionStatusCode preconditionStatus;
        /// <summary>
        /// Null until InitializeAsync loads it, and it stays null if the file is absent or fails to
        /// load; the region setters skip their checks while it is null.
        /// </summary>
        private FirmwareBuildVector buildVector;
        /// <summary>
        /// Kept apart from preconditionStatus: it becomes true only when a target scan leaves
        /// updateTargetStack empty. The two can disagree until StartUpdateAsync reconciles them.
        /// </summary>
        private bool isFirmwareUpToDate;
        /// <summary>
        /// Set true just before each FirmwareUpdate call and false before BootNormal, so
        /// OnDeviceAbsent considers a retry only while a write has been issued.
        /// </summary>
        private bool retryOnDeviceAbsent;
        /// <summary>
        /// Set when updateRetryTimer is armed and cleared first thing in its tick, so
        /// OnDeviceAbsent ignores further removals while a retry is already queued.
        /// </summary>
        private bool updateRetryTimerRunning;
        /// <summary>
        /// Taken from the device in either constructor path and refreshed in InitializeAsync.
        /// Headset probes, and the headset-missing failure in OnDevicePresent, apply only when it
        /// is true.
        /// </summary>
        private bool hasDockableHeadset;
        /// <summary>
        /// Keeps StartUpdateAsync's selective branch from queuing a second language pack target
        /// when InitializeAsync already queued one.
        /// </summary>
        private bool languagePackTargetAdded;
        /// <summary>
        /// Set only by the LanguagePackRegion setter, never by InitializeAsync's default region, so
        /// GetPreconditionStatusAsync reacts only to a region the caller chose.
        /// </summary>
        private bool languagePackRegionHasBeenSet;
        private bool tunePackRegionHasBeenSet;
        /// <summary>
        /// Starts true in InitializeAsync and is cleared when a headset probe throws. When it is
        /// true, StartUpdateAsync's full rebuild queues headset firmware.
        /// </summary>
        private bool headsetPresent;
        /// <summary>
        /// Set when an eTARGET_SECONDARY target is popped. The first REBOOTED then only records the
        /// state, and the run waits for the device to come back.
        /// </summary>
        private bool secondaryImageUpdatePending;
        /// <summary>
        /// Marks that the attach response arrived after BootNormal; the next matching device-added
        /// event then finishes the run instead of sending another attach event.
        /// </summary>
        private bool attachReceived;
        /// <summary>
        /// True when the device can dock a headset but the vector has no headset files. In that
        /// case updates may go on with the headset absent.
        /// </summary>
        private bool noHeadsetFwInBuildVector;
        /// <summary>
        /// DFU product ID that selects per-family behaviour and is used for every IsAttached and
        /// OpenDevice call while the device is in update mode.
        /// </summary>
        private ProductId fwUpdateModePid;

        /// <summary>
        /// Defaults to EmeaAuNz in InitializeAsync, is replaced by the vector's default language
        /// pack region when the vector has region-specific files, and is replaced again by the
        /// setter.
        /// </summary>
        private RegionId _languagePackRegion;
        private RegionId _tunePackRegion;
        /// <summary>
        /// Number of targets in this run, fixed in StartFirmwareUpdateTimerTick as the queued count
        /// plus the target just popped. It is the divisor of every progress figure and drops by one
        /// when a Bluetooth target is skipped.
        /// </summary>
        private int totalDownloads;
        /// <summary>
        /// Percentage already earned by finished targets; it is 0 while the first target is
        /// written.
        /// </summary>
        private int overallProgress;
        /// <summary>
        /// Highest percentage reported so far. Progress reports use the maximum of this and the new
        /// figure so the bar does not move back, except in RETRY, which resets it.
        /// </summary>
        private int lastProgressPercent;
        /// <summary>
        /// Counts failed open attempts and is reset in StartUpdateAsync. A value of zero also marks
        /// the first tick, when the native present and absent handlers are installed.
        /// </summary>
        private int failedOpenDeviceAttempts;
        /// <summary>
        /// Shared by OnDeviceAbsent and OnProgress and compared against MAX_RETRIES. Only
        /// InitializeAsync resets it, not each new target.
        /// </summary>
        private int retryCount;

        /// <summary>
        /// Region read from the device in InitializeAsync and compared with LanguagePackRegion to
        /// tell whether the caller asked for a different pack.
        /// </summary>
        private RegionId currentLanguagePackRegionCode;
        private RegionId currentTunePackRegionCode;

        private State currentState;
        /// <summary>
        /// Target being written. RETRY writes it again, and failure messages name it through
        /// currentTargetName.
        /// </summary>
        private UpdateTarget currentUpdateTarget;
        /// <summary>
        /// Kept from InitializeAsync's legacy path so that StartUpdateAsync can change its Filename
        /// when the region changes after the target was already queued.
        /// </summary>
        private UpdateTarget languagePackUpdateTarget;
        /// <summary>
        /// Created in InitializeAsync. It is the work list that StartFirmwareUpdateTimerTick and
        /// EnterState(COMPLETED) pop one target at a time; an empty stack means nothing is left to
        /// write.
        /// </summary>
        private UpdateTargetStack updateTargetStack;

        /// <summary>
        /// Created in StartUpdateAsync and set to null in REBOOTED and Dispose.
        /// StartFirmwareUpdateTimerTick and UpdateRetryTimerTick return without work when it is
        /// null.
        /// </summary>
        private SitelHidFwuWrapper.SitelHidFwUpdateApi sitelFwuApi;
        /// <summary>
        /// One-shot timers, each created without a due time and armed with Change(due, -1);
        /// Change(-1, -1) disarms them. driverInstallationPollTimer is created only when the device
        /// first had to be switched into update mode.
        /// </summary>
        private Timer driverInstallationPollTimer;
        private Timer openDeviceRetryTimer;
        private Timer updateRetryTimer;
        private Timer startFirmwareUpdateTimer;
        private Timer timerDevicePresentTimeout;
        private Timer timerRebootTimeout;
        private Timer attachEventTimeoutTimer;
        private Timer secondaryImageUpdateCompletedTimeoutTimer;

        /// <summary>
        /// Signature of EnterState, used so that EnterStateAsync can start transitions through
        /// BeginInvoke.
        /// </summary>
        private delegate void StateTransitionDelegate(State newState);

        /// <summary>
        /// Points at EnterState from InitializeAsync onward.
        /// </summary>
        private StateTransitionDelegate stateTransitionHandler;
        /// <summary>
        /// The scanner, HID device and protocol handler are set only on the secondary image path
        /// after BootNormal, and are released in Dispose.
        /// </summary>
        private IUsbDeviceScanner deviceScanner;
        private IUsbHidDevice hidDevice;
        private IGnProtocol gnpHandler;

        /// <summary>
        /// Set before any other work in InitializeAsync, so a second call returns at once even if
        /// the first one ended early with an error status.
        /// </summary>
        private bool isInitialized;

        /// <summary>
        /// Arguments are percent, status, a flag that is true on every failure, removal and
        /// completion report in this class and false on in-progress ones, and a message.
        /// </summary>
        public event FirmwareUpdateProgressHandler ProgressChanged;

        /// <summary>
        /// Used for a device running normal firmware. The DFU PID and headset flag are read from
        /// the device later, in InitializeAsync. A null device or firmwareFile throws
        /// ArgumentNullException; a null logger or null services are not checked here.
        /// </summary>
        public SitelFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IDeviceFwuInfoRepository fwuInfoRepository, IDevice device, string firmwareFile)
        {
            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.fwuInfoRepository = fwuInfoRepository;
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
        }

        /// <summary>
        /// For a device reachable only in update mode: device stays null, so InitializeAsync
        /// queries nothing and StartUpdateAsync takes its full-rebuild branch. The DFU PID and
        /// headset flag are copied here because nothing else sets them while device is null.
        /// </summary>
        public SitelFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IDeviceFwuInfoRepository fwuInfoRepository, IRecoverableDevice device, string firmwareFile)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.fwuInfoRepository = fwuInfoRepository;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.fwUpdateModePid = device.FirmwareUpdateModeProductId;
            this.hasDockableHeadset = device.HasDockableHeadset;
        }

        /// <summary>
        /// Returns preconditionStatus after re-checking what can change between InitializeAsync and
        /// this call: whether a full update was requested, whether the headset can be reached, and
        /// whether the chosen regions still match the device. The result is written back into the
        /// field, so StartUpdateAsync sees the same value.
        /// </summary>
        public async Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // An up-to-date verdict is dropped when SkipSubtargetUpdateIfUpToDate is false,
            // because StartUpdateAsync then queues every target whatever its version.
            if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE && SkipSubtargetUpdateIfUpToDate == false)
            {
                preconditionStatus = PreconditionStatusCode.PC_OK;
            }

            if (device != null)
            {
                if (preconditionStatus == PreconditionStatusCode.PC_OK || preconditionStatus == PreconditionStatusCode.PC_WORK_PENDING)
                {
                    /* Strictly speaking this will never happen when using the listener - headset presence is ensured before a
                     * firmware updater instance is created. The code is maintained in order to keep the older static
                     * firmware update tool functional - at least no change to the old tool will be carried out.
                     */
                    if (device.HasDockableHeadset && noHeadsetFwInBuildVector == false && AllowNoDockedHeadset == false)
                    {
                        // The headset firmware version at Address.HS_CRADLE is read first; if that
                        // throws, the device is asked whether a headset is docked. Either success
                        // promotes PC_WORK_PENDING to PC_OK. A docked answer of false leaves
                        // PC_WORK_PENDING, and a second exception also clears headsetPresent.
                        try
                        {
                            await device.GetGnpFirmwareVersionAsync(Address.HS_CRADLE);
                            headsetPresent = true;
                            if (preconditionStatus == PreconditionStatusCode.PC_WORK_PENDING)
                            {
                                preconditionStatus = PreconditionStatusCode.PC_OK;
                            }
                        }
                        catch (Exception)
                        {
                            preconditionStatus = PreconditionStatusCode.PC_WORK_PENDING;

                            try
                            {
                                if (await device.IsHeadsetDockedAsync() == true)
                                {
                                    headsetPresent = true;

                                    if (preconditionStatus == PreconditionStatusCode.PC_WORK_PENDING)
                                    {
                                        preconditionStatus = PreconditionStatusCode.PC_OK;
                                    }
                                }
                            }
                            catch (Exception)
                            {
                                headsetPresent = false;   // Assume headset not present on error
                            }
                        }
                    }
                }

                /* If a change of the language pack region code has been requested by the application after initialization,
                 * we want to check here if the region matches the current language pack.
                 */
                if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE && device.SupportsLanguagePackRegion && languagePackRegionHasBeenSet == true && currentLanguagePackRegionCode != LanguagePackRegion)
                {
                    // Example: InitializeAsync read region A from the device and found nothing to
                    // update. If the caller then sets LanguagePackRegion to B, the status becomes
                    // PC_OK so that StartUpdateAsync can queue the pack for B.
                    preconditionStatus = PreconditionStatusCode.PC_OK;
                }

                /* The tune pack region might have been changed after initialization */
                if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE && device.SupportsTunePackRegion && tunePackRegionHasBeenSet == true && currentTunePackRegionCode != TunePackRegion)
                {
                    // Same rule for the tune pack; tunePackRegionHasBeenSet keeps
                    // InitializeAsync's default region from counting as a change.
                    preconditionStatus = PreconditionStatusCode.PC_OK;
                }
            }

            return preconditionStatus;
        }

        /// <summary>
        /// Set from buildVector.MainVersion in InitializeAsync as soon as the file loads, even when
        /// later device checks fail.
        /// </summary>
        public FirmwareVersion FirmwareFileVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Read from the device in InitializeAsync. It stays null when built from an
        /// IRecoverableDevice, or when InitializeAsync returns before the read.
        /// </summary>
        public FirmwareVersion DeviceFirmwareVersion
        {
            get;
            private set;
        }

        /// <summary>
        /// Used only in StartUpdateAsync's generic branch: when the vector has language-specific
        /// files and the device supports a language code, an online firmware file for this language
        /// is required.
        /// </summary>
        public LanguageId LanguageCode
        {
            get;
            set;
        }

        /// <summary>
        /// Setting it re-evaluates preconditionStatus only when a loaded vector has region-specific
        /// language packs. PC_LANGPAC_REGION_REQUIRED clears once the vector has files for the new
        /// region, and PC_FW_UP_TO_DATE holds only if the device already uses that region; any
        /// other status is left alone.
        /// </summary>
        public RegionId LanguagePackRegion
        {
            get
            {
                return _languagePackRegion;
            }
            set
            {
                _languagePackRegion = value;
                languagePackRegionHasBeenSet = true;

                if (buildVector != null)
                {
                    if (buildVector.HasLanguagePacksWithRegion() == true)
                    {
                        if (preconditionStatus == PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED)
                        {
                            if (buildVector != null && buildVector.FirmwareFiles.WithRegion(_languagePackRegion).Any() == true)
                            {
                                // Example: the status is PC_LANGPAC_REGION_REQUIRED and the region
                                // is set to one the vector carries. With isFirmwareUpToDate false
                                // the status becomes PC_OK, and with it true PC_FW_UP_TO_DATE. A
                                // region the vector lacks leaves the status unchanged.
                                preconditionStatus = IsFirmwareUpToDate == false ? PreconditionStatusCode.PC_OK : PreconditionStatusCode.PC_FW_UP_TO_DATE;
                            }
                        }
                        else if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE)
                        {
                            // Example: the device uses region A, everything is up to date, and the
                            // region is set to B. The comparison fails and the status drops to
                            // PC_OK, so StartUpdateAsync will write the pack for B.
                            preconditionStatus = IsFirmwareUpToDate == true && currentLanguagePackRegionCode == _languagePackRegion ? PreconditionStatusCode.PC_FW_UP_TO_DATE : PreconditionStatusCode.PC_OK;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors LanguagePackRegion for tune packs, gated by HasTunePacksWithRegion and
        /// PC_TUNEPAC_REGION_REQUIRED.
        /// </summary>
        public RegionId TunePackRegion
        {
            get
            {
                return _tunePackRegion;
            }
            set
            {
                _tunePackRegion = value;
                tunePackRegionHasBeenSet = true;

                if (buildVector != null)
                {
                    if (buildVector.HasTunePacksWithRegion() == true)
                    {
                        if (preconditionStatus == PreconditionStatusCode.PC_TUNEPAC_REGION_REQUIRED)
                        {
                            if (buildVector != null && buildVector.FirmwareFiles.WithRegion(_tunePackRegion).Any() == true)
                            {
                                preconditionStatus = IsFirmwareUpToDate == false ? PreconditionStatusCode.PC_OK : PreconditionStatusCode.PC_FW_UP_TO_DATE;
                            }
                        }
                        else if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE)
                        {
                            preconditionStatus = IsFirmwareUpToDate == true && currentTunePackRegionCode == _tunePackRegion ? PreconditionStatusCode.PC_FW_UP_TO_DATE : PreconditionStatusCode.PC_OK;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Null before InitializeAsync, and also when the file was absent or failed to load.
        /// </summary>
        public FirmwareBuildVector BuildVectorInfo
        {
            get
            {
                return buildVector;
            }
        }

        public bool IsFirmwareUpToDate
        {
            get
            {
                return isFirmwareUpToDate;
            }
        }

        /// <summary>
        /// When false, which is the default, StartUpdateAsync rebuilds updateTargetStack with every
        /// target of the device family regardless of version. When true and a device is known, only
        /// outdated targets are queued.
        /// </summary>
        public bool SkipSubtargetUpdateIfUpToDate
        {
            get; set;
        }

        /// <summary>
        /// When true, StartUpdateAsync creates a folder under LocalApplicationData and passes a
        /// subfolder path to sitelFwuApi.Init; otherwise Init receives null.
        /// </summary>
        public bool CreateLogFile
        {
            get; set;
        }

        /// <summary>
        /// Lets an update proceed without a docked headset. It skips the presence probe in
        /// GetPreconditionStatusAsync, drops headset targets in OnDevicePresent when none is found,
        /// and lets PC_WORK_PENDING through StartUpdateAsync.
        /// </summary>
        public bool AllowNoDockedHeadset
        {
            get; set;
        }

        /// <summary>
        /// Builds the final target list, refuses to start unless the resulting status is
        /// acceptable, then opens a native session, creates the timers and puts the device into
        /// update mode. It returns once the first timer is armed, and the update itself runs on
        /// timer and native callbacks. Failures up to that point are thrown as
        /// PreconditionNotSatisfiedException or FirmwareUpdateFailedException; later ones arrive
        /// only through ProgressChanged.
        /// </summary>
        public async Task StartUpdateAsync()
        {
            /* Sitel permits to provide a firmware file location without prviously calling Init() as defined by the interface,
             * so we need to ensure that the updater has been properly initialized.
             */
            if (currentState != State.READY || firmwareFile == null)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_INTERNAL_PROBLEM);
            }

            // Both counters start over for each run, because the progress floor and the
            // open-attempt limit apply per update.
            lastProgressPercent = 0;
            failedOpenDeviceAttempts = 0;

            // Full rebuild: every target of the device family is queued regardless of version,
            // either because there is no device to compare against or because
            // SkipSubtargetUpdateIfUpToDate is off.
            if (device == null || SkipSubtargetUpdateIfUpToDate == false)
            {
                updateTargetStack.Clear();
                languagePackTargetAdded = false;

                try
                {
                    // The push order within each family decides the order in which Pop returns
                    // targets, so reordering the pushes changes the order of writes.
                    switch (fwUpdateModePid.Value)
                    {
                        case DOLPHIN_BASIC_DFU_PID:
                            // Any exception thrown while looking up these files is turned into
                            // PC_FILE_NOT_SUPPORTED by the generic catch below.
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_BASE, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY).First()));

                            // headsetPresent is true from InitializeAsync unless a headset probe
                            // threw, so headset firmware is queued by default.
                            if (headsetPresent == true)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_HEADSET, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First()));
                            }
                            break;
                        case DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID:
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_BLUECORE, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_BLUECORE).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_BLUECORE_PATCH, buildVector.GetGraphics(TargetID.xTARGET_PRIMARY).First()));

                            // This family requires a language pack for the selected region;
                            // without one, the start is refused with PC_LANGPAC_REGION_REQUIRED
                            // rather than proceeding without the pack.
                            FirmwareFile languagePack = buildVector.FindLanguagePack(TargetID.xTARGET_PRIMARY, this.LanguagePackRegion);
                            if (languagePack != null)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_LANGUAGEPACK, languagePack.Filename, "language pack", null));
                                languagePackTargetAdded = true;
                            }
                            else
                            {
                                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED);
                            }

                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPA).First()));

                            if (headsetPresent == true)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_HEADSET, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First()));
                            }
                            break;
                        case SCORPIO_DFU_PID:
                        case MARVIN_GARDENS_DFU_PID:
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_CPLD, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_BLUECORE).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_SENSOR, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_SENSOR).First()));

                            if (headsetPresent == true)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_HEADSET, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First()));
                            }
                            break;
                        case CHIBA_DFU_PID:
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_SR_CPLD, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_SPP).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_SENSOR, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_SENSOR).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_GRAPHICS, buildVector.GetGraphics(TargetID.xTARGET_PRIMARY).First()));

                            FirmwareFile languagePackNew = buildVector.FindLanguagePack(TargetID.xTARGET_PRIMARY, this.LanguagePackRegion);
                            if (languagePackNew != null)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_LANGPACK_UPDATE, languagePackNew.Filename, "language pack", null));
                                languagePackTargetAdded = true;
                            }
                            else
                            {
                                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED);
                            }
                            break;

                        case MANILA_DFU_PID:
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_PATCH_BASE, buildVector.GetPsKeys(TargetID.xTARGET_PRIMARY).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_BASE, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPA).First()));
                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR, buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPB).First()));

                            if (headsetPresent == true)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_PATCH_HEADSET, buildVector.GetPsKeys(TargetID.xTARGET_HEADSET).First()));
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_HEADSET, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPA).First()));
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR_HEADSET, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPB).First()));
                            }
                            break;

                        default:
                            // A vector holding only headset firmware, alone or with its headset
                            // bootloader and bootloader loader (1 or 3 files), is written as a
                            // single eTARGET_FW_BASE target. InitializeAsync applies the same
                            // test.
                            if (buildVector.FirmwareFiles.Count == 1 && buildVector.GetFiles(ContentID.xCID_TARGET_ONLINE_FIRMWARE).Any(TargetID.xTARGET_HEADSET) ||
                                    buildVector.FirmwareFiles.Count == 3 && buildVector.GetFiles(ContentID.xCID_TARGET_ONLINE_FIRMWARE).Any(TargetID.xTARGET_HEADSET) &&
                                        buildVector.GetFiles(ContentID.xCID_TARGET_OFFLINE_BOOTLOADER).Any(TargetID.xTARGET_HEADSET) && buildVector.GetFiles(ContentID.xCID_TARGET_OFFLINE_BOOTLOADER_LOADER).Any(TargetID.xTARGET_HEADSET))
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_BASE, buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First()));
                            }
                            else if (Helpers.IsBuildVectorValidForGenericUpdate(buildVector))
                            {
                                // Generic path: these three checks refuse the start when the
                                // vector splits files by region or language and none matches the
                                // current choice. Each check is skipped when the device does not
                                // support it, and all three apply when no device is known.
                                if (device == null || device.SupportsLanguagePackRegion == true)
                                {
                                    if (buildVector.HasLanguagePacksWithRegion() == true && buildVector.HasLanguagePack(this.LanguagePackRegion) == false)
                                    {
                                        throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED);
                                    }
                                }

                                if (device == null || device.SupportsTunePackRegion == true)
                                {
                                    if (buildVector.HasTunePacksWithRegion() == true && (buildVector.GetTunePacks(TunePackRegion).Any() == false))
                                    {
                                        throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_TUNEPAC_REGION_REQUIRED);
                                    }
                                }

                                if (device == null || device.SupportsLanguageCode == true)
                                {
                                    if (buildVector.HasLanguageSpecificFirmwareFiles == true && buildVector.GetFiles(ContentID.xCID_TARGET_ONLINE_FIRMWARE).WithLanguage(this.LanguageCode).Any() == false)
                                    {
                                        throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED);
                                    }
                                }

                                // The last argument is true only when no headset was found and
                                // updating without a headset is allowed. Whatever this call pushes
                                // becomes the whole work list.
                                if (updateTargetStack.PushUpdateTargets(buildVector, LanguagePackRegion, TunePackRegion, headsetPresent == false && (noHeadsetFwInBuildVector == true || AllowNoDockedHeadset == true)) == false)
                                {
                                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_FILE_NOT_SUPPORTED);
                                }
                            }
                            else
                            {
                                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_UPDATE_NOT_SUPPORTED);
                            }
                            break;
                    }
                }
                catch (PreconditionNotSatisfiedException)
                {
                    throw;
                }
                catch (Exception)
                {
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_FILE_NOT_SUPPORTED);
                }

                // Any queued target means an earlier up-to-date verdict no longer holds.
                if (updateTargetStack.Count > 0)
                {
                    isFirmwareUpToDate = false;

                    /* Change the preconditionStatus to PC_OK in case GetPreconditionStatus() has been invoked by the client - the
                     * preconditionStatus and isFirmwareUpToDate can differ because the variables are evaluated by different methods.
                     */
                    if (preconditionStatus == PreconditionStatusCode.PC_FW_UP_TO_DATE)
                    {
                        preconditionStatus = PreconditionStatusCode.PC_OK;
                    }
                }
            }
            else
            {
                // Selective branch: only targets whose version differs are queued. Any status
                // other than PC_OK stops the start here, including PC_WORK_PENDING, which
                // InitializeAsync accepts.
                if (Helpers.IsBuildVectorValidForGenericUpdate(buildVector))
                {
                    /* If sub-target update is enabled we shouldn't disregard which devices are connected, but only push targets that is supported by the device firmware */
                    PreconditionStatusCode status = await updateTargetStack.PushUpdateTargetsThatAreNotUpToDateAsync(device, buildVector, LanguagePackRegion, TunePackRegion, (noHeadsetFwInBuildVector == true || AllowNoDockedHeadset == true));
                    this.preconditionStatus = status;

                    if (this.preconditionStatus != PreconditionStatusCode.PC_OK)
                    {
                        throw new PreconditionNotSatisfiedException(this.preconditionStatus);
                    }
                }
                else if (device.SupportsLanguagePackRegion && currentLanguagePackRegionCode != LanguagePackRegion)
                {
                    /* Device isn't up to date */
                    FirmwareFile newLanguagePack = buildVector.GetLanguagePacks(TargetID.xTARGET_PRIMARY, this.LanguagePackRegion).FirstOrDefault();
                    // For legacy families only a change of language pack region can add work here.
                    // If no pack was queued yet, a target is pushed, as eTARGET_LANGPACK_UPDATE
                    // for CHIBA_DFU_PID and eTARGET_FW_LANGUAGEPACK otherwise. If InitializeAsync
                    // already queued it, that queued object gets the new file name instead of a
                    // second entry being added.
                    if (newLanguagePack != null)
                    {
                        if (languagePackTargetAdded == false)
                        {
                            if (fwUpdateModePid.Value == CHIBA_DFU_PID)
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_LANGPACK_UPDATE, newLanguagePack.Filename, "language pack", null));
                            }
                            else
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_LANGUAGEPACK, newLanguagePack.Filename, "language pack", null));
                            }
                            languagePackTargetAdded = true;
                        }
                        else if (languagePackUpdateTarget != null)
                        {
                            /* Language pack target was added in init(), the filename needs to be updated to comply with the new region */
                            languagePackUpdateTarget.Filename = newLanguagePack.Filename;
                        }
                    }
                    else
                    {
                        throw new PreconditionNotSatisfiedException(PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED);
                    }
                }
            }

            // Nothing to write: the status becomes PC_FW_UP_TO_DATE, which the check below then
            // throws. A start with an empty stack therefore ends in
            // PreconditionNotSatisfiedException carrying PC_FW_UP_TO_DATE.
            if (updateTargetStack.Count == 0)
            {
                isFirmwareUpToDate = true;
                preconditionStatus = PreconditionStatusCode.PC_FW_UP_TO_DATE;
            }

            // Only PC_OK passes, plus PC_WORK_PENDING when the update may run without a headset.
            // For example, PC_WORK_PENDING with AllowNoDockedHeadset false and headset firmware in
            // the vector throws.
            if (!(preconditionStatus == PreconditionStatusCode.PC_WORK_PENDING && (noHeadsetFwInBuildVector == true || AllowNoDockedHeadset == true)))
            {
                if (preconditionStatus != PreconditionStatusCode.PC_OK)
                {
                    throw new PreconditionNotSatisfiedException(this.preconditionStatus);
                }
            }

            // From here the run is committed: a second StartUpdateAsync call fails the READY
            // check.
            currentState = State.STARTED;

            // Each run gets a new native session. The progress handler is set now, while the
            // present and absent handlers are installed on the first OpenDeviceRetryTimerTick.
            sitelFwuApi = new SitelHidFwuWrapper.SitelHidFwUpdateApi();

            string logFolderPath = null;
            if (CreateLogFile == true)
            {
                string fenlarioAppDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fenlario");
                if (!System.IO.Directory.Exists(fenlarioAppDataFolder))
                {
                    System.IO.Directory.CreateDirectory(fenlarioAppDataFolder);
                }

                logFolderPath = System.IO.Path.Combine(fenlarioAppDataFolder, "SitelFwu");
            }

            sitelFwuApi.Init(logFolderPath);
            sitelFwuApi.SetProgressHandler(OnProgress);

            // The timers are created unarmed, so none fires until a later Change call.
            startFirmwareUpdateTimer = new Timer(new TimerCallback(StartFirmwareUpdateTimerTick));
            timerDevicePresentTimeout = new Timer(new TimerCallback(TimerDevicePresentTimeoutTick));
            timerRebootTimeout = new Timer(new TimerCallback(TimerRebootTimeoutTick));
            openDeviceRetryTimer = new Timer(new TimerCallback(OpenDeviceRetryTimerTick));
            updateRetryTimer = new Timer(new TimerCallback(UpdateRetryTimerTick));

            attachEventTimeoutTimer = new Timer(new TimerCallback(AttachEventTimeoutTimerTick));
            secondaryImageUpdateCompletedTimeoutTimer = new Timer(new TimerCallback(SecondaryImageUpdateCompletedTimeoutTimerTick));

            // The device is already in update mode, so the mode switch and the driver wait are
            // skipped and the first open attempt follows after 4 seconds.
            if (usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
            {
                openDeviceRetryTimer.Change(4000, -1);
            }
            else
            {
                // Without a device object the switch command cannot be sent, so a recoverable
                // device that is not attached in update mode cannot be started.
                if (device == null)
                {
                    throw new FirmwareUpdateFailedException("No compatible device found");
                }

                /* Trigger Fenlario driver to install the correct usb composite driver including the HID driver for firmware update. This is requred on Windows 8.1 and newer */
                int cmdRetryCount = 0;
                // The switch command is tried twice in all, 500 ms apart: the first failure
                // re-sends it and the second throws FirmwareUpdateFailedException.
                while (true)
                {
                    try
                    {
                        await device.EnterFwUpdateModeAsync();
                        logger.LogDebug("Command ENTER_FIRMWARE_UPDATE_MODE sent to device");
                        break;
                    }
                    catch (Exception e)
                    {
                        logger.LogError(e, "Sending ENTER_FIRMWARE_UPDATE_MODE failed.");
                        if (++cmdRetryCount < 2)
                        {
                            logger.LogDebug("Re-sending ENTER_FIRMWARE_UPDATE_MODE command");
                            Thread.Sleep(500);
                            continue;
                        }
                        throw new FirmwareUpdateFailedException("Enter firmware update mode command failed");
                    }
                }

                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Switching device to firmware update mode");

                // From now on, driver installation is polled every 5 seconds, and only when it is
                // idle does DriverInstallationPollTimerTick hand over to the open attempts.
                driverInstallationPollTimer = new Timer(new TimerCallback(DriverInstallationPollTimerTick));
                driverInstallationPollTimer.Change(5000, -1);
            }
        }

        /// <summary>
        /// Fixed 30-minute bound on a whole run, whatever the number of targets.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30);
        }

        public bool OnDeviceAttachedAfterUpdate(IDevice device)
        {
            return true;  // The updater will report 100% progress when rebooting is detected
        }

        /// <summary>
        /// Loads the build vector and decides what needs updating, storing the verdict in
        /// preconditionStatus instead of throwing: each problem sets a code and returns early. With
        /// a device, it reads the DFU PID and firmware version, then either asks updateTargetStack
        /// for outdated targets (generic vector) or compares versions itself per device family,
        /// queuing each outdated target. It runs only once per instance.
        /// </summary>
        public async Task InitializeAsync()
        {
            if (isInitialized)
            {
                return;
            }

            isInitialized = true;

            updateTargetStack = new UpdateTargetStack(logger);

            stateTransitionHandler = EnterState;

            // Defaults for a fresh run; headsetPresent starts true, so headset targets are assumed
            // until a probe fails.
            preconditionStatus = PreconditionStatusCode.PC_OK;
            currentState = State.READY;
            _languagePackRegion = RegionId.EmeaAuNz;
            _tunePackRegion = RegionId.EmeaAuNz;
            languagePackRegionHasBeenSet = false;
            tunePackRegionHasBeenSet = false;
            retryCount = 0;
            retryOnDeviceAbsent = false;
            languagePackTargetAdded = false;
            languagePackUpdateTarget = null;
            headsetPresent = true;

            // Without the file, the status is PC_FILE_NOT_FOUND, buildVector stays null and
            // nothing else is read.
            if (!System.IO.File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.PC_FILE_NOT_FOUND;
                return;
            }

            try
            {
                buildVector = BuildVectorReader.Load(firmwareFile);
                // The vector's default regions replace EmeaAuNz only when the vector has
                // region-specific files and declares a default for that collection type. The
                // backing fields are written directly, so the HasBeenSet flags stay false.
                if (buildVector.HasRegionSpecificFirmwareFiles == true)
                {
                    Region defLangPackRegion = buildVector.RegionCollections.GetDefaultRegion(RegionCollectionType.LanguagePack);
                    if (defLangPackRegion != null)
                    {
                        _languagePackRegion = defLangPackRegion.Id;
                    }

                    Region defTunePackRegion = buildVector.RegionCollections.GetDefaultRegion(RegionCollectionType.TunePack);
                    if (defTunePackRegion != null)
                    {
                        _tunePackRegion = defTunePackRegion.Id;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from loading is logged and reported as PC_FILE_NOT_SUPPORTED.
                logger.LogError(e, "BuildVectorReader.Load exception");
                preconditionStatus = PreconditionStatusCode.PC_FILE_NOT_SUPPORTED;
                return;
            }

            /* NOTE: We set the property BEFORE the headset check because this method is called by the listener before the headset
             * is registered, and we still want a correct version number for the backlog.
             */
            FirmwareFileVersion = buildVector.MainVersion;
            isFirmwareUpToDate = false;

            if (device != null)
            {
                try
                {
                    // An exception while reading the DFU PID ends initialization with
                    // PC_UPDATE_NOT_SUPPORTED, before any firmware version is read.
                    fwUpdateModePid = device.FirmwareUpdateModeProductId;
                }
                catch (Exception)
                {
                    // Unknown device
                    preconditionStatus = PreconditionStatusCode.PC_UPDATE_NOT_SUPPORTED;
                    return;
                }

                FirmwareVersion fwVersion = await device?.GetFirmwareVersionAsync();
                DeviceFirmwareVersion = fwVersion;

                // A vector that does not list this PID ends with PC_INCOMPATIBLE_DEVICE before any
                // target is queued.
                if (!buildVector.IsUsbPidSupported(fwUpdateModePid))
                {
                    preconditionStatus = PreconditionStatusCode.PC_INCOMPATIBLE_DEVICE;
                    return;
                }

                hasDockableHeadset = device.HasDockableHeadset;

                /* Check if there's firmware for the headset in the build vector. This will be used to determine wether to check the
                 * header for the presence of a headset or not (some main controllers has firmware for a headset, others don't).
                 */
                if (hasDockableHeadset == true && !buildVector.FirmwareFiles.WithTarget(TargetID.xTARGET_HEADSET).Any())
                {
                    noHeadsetFwInBuildVector = true;
                }

                // For generic vectors, updateTargetStack compares versions itself. PC_WORK_PENDING
                // is let through here, unlike any other non-OK result, so an absent headset does
                // not stop the current regions from being read.
                if (Helpers.IsBuildVectorValidForGenericUpdate(buildVector))
                {
                    logger.LogDebug("Build vector is valid for generic Sitel update");

                    /* Add update targets and update status */
                    PreconditionStatusCode status = await updateTargetStack.PushUpdateTargetsThatAreNotUpToDateAsync(device, buildVector, LanguagePackRegion, TunePackRegion, noHeadsetFwInBuildVector == true || AllowNoDockedHeadset == true);
                    this.preconditionStatus = status;

                    if (this.preconditionStatus != PreconditionStatusCode.PC_OK && this.preconditionStatus != PreconditionStatusCode.PC_WORK_PENDING)
                    {
                        return;
                    }

                    try
                    {
                        // The device's current regions are stored for later comparison with the
                        // chosen ones; a failed read gives PC_REGION_PROBLEM.
                        if (device.SupportsLanguagePackRegion)
                        {
                            currentLanguagePackRegionCode = await device.GetLanguagePackRegionAsync(Address.BASE);
                        }

                        if (device.SupportsTunePackRegion)
                        {
                            currentTunePackRegionCode = await device.GetTunePackRegionAsync(Address.BASE);
                        }
                    }
                    catch (Exception)
                    {
                        preconditionStatus = PreconditionStatusCode.PC_REGION_PROBLEM;
                        return;
                    }
                }
                else
                {
                    // Legacy path: versions are compared here per device family and only differing
                    // targets are pushed. primaryFWVersion is reused further down for the
                    // secondary and headset versions.
                    FirmwareVersion primaryFWVersion = null;

                    try
                    {
                        /* Determine which targets to update */
                        if (buildVector.FirmwareFiles.Count == 1 && buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).Any() ||
                                buildVector.FirmwareFiles.Count == 3 && buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).Any() &&
                                    buildVector.GetBootloaders(TargetID.xTARGET_HEADSET).Any() && buildVector.GetBootloaderLoaders(TargetID.xTARGET_HEADSET).Any())
                        {
                            /* Note that bootloader and bootloader loader updates are handled by the base targets, even when these files are stored along the
                             * HS_Doc_Prim FW for certain projects.
                             */
                            FirmwareFile headsetFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First();
                            // In the headset-only case the file's version is compared with the
                            // device's main firmware version, and the file is queued as
                            // eTARGET_FW_BASE when they differ.
                            if (headsetFWFileEntry != null && headsetFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                            {
                                updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_BASE, headsetFWFileEntry));
                            }
                        }
                        else
                        {
                            FirmwareFile primaryFWFileEntry;

                            // Primary image per family; a family not listed ends with
                            // PC_UPDATE_NOT_SUPPORTED.
                            switch (fwUpdateModePid.Value)
                            {
                                case MANILA_DFU_PID:
                                    // For MANILA_DFU_PID the DSPA version decides, and when it
                                    // differs both the primary PS keys and the DSPA image are
                                    // queued.
                                    primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPA).First();

                                    if (primaryFWFileEntry != null && primaryFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                                    {
                                        primaryFWFileEntry = buildVector.GetPsKeys(TargetID.xTARGET_PRIMARY).First();
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_PATCH_BASE, primaryFWFileEntry));

                                        primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPA).First();
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_BASE, primaryFWFileEntry));
                                    }
                                    break;

                                case DOLPHIN_BASIC_DFU_PID:
                                    primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY).First();

                                    if (primaryFWFileEntry != null && primaryFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                                    {
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_BASE, primaryFWFileEntry));
                                    }
                                    break;

                                case DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID:
                                    primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_BLUECORE).First();

                                    if (primaryFWFileEntry != null && primaryFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                                    {
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_BLUECORE, primaryFWFileEntry));
                                    }
                                    break;
                                case SCORPIO_DFU_PID:
                                case MARVIN_GARDENS_DFU_PID:
                                    primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_BLUECORE).First();
                                    if (primaryFWFileEntry != null && primaryFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                                    {
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_CPLD, primaryFWFileEntry));
                                    }
                                    break;
                                case CHIBA_DFU_PID:
                                    primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_SPP).First();
                                    if (primaryFWFileEntry != null && primaryFWFileEntry.Version != await device.GetFirmwareVersionAsync())
                                    {
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_SR_CPLD, primaryFWFileEntry));
                                    }
                                    break;
                                default:
                                    preconditionStatus = PreconditionStatusCode.PC_UPDATE_NOT_SUPPORTED;
                                    return;
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the primary comparison, including a failed version
                        // read, is reported as PC_COMMUNICATION_PROBLEM.
                        preconditionStatus = PreconditionStatusCode.PC_COMMUNICATION_PROBLEM;
                        return;
                    }

                    /* Procedure to evaluate and compare firmware versions on slave targets */
                    if (device.SupportsLanguagePackRegion)
                    {
                        // On devices that support a language pack region, the graphics image and
                        // the language pack are compared as well. The graphics target is
                        // eTARGET_FW_GRAPHICS on CHIBA_DFU_PID and eTARGET_BLUECORE_PATCH
                        // otherwise, and any exception in this block gives PC_REGION_PROBLEM.
                        try
                        {
                            FirmwareVersion graphicsFWVersion = await device.GetGraphicsFirmwareVersionAsync(Address.BASE);
                            FirmwareFile primaryFWFileEntry = buildVector.GetGraphics(TargetID.xTARGET_PRIMARY).First();

                            if (primaryFWFileEntry != null && primaryFWFileEntry.Version != graphicsFWVersion)
                            {
                                if (fwUpdateModePid.Value == CHIBA_DFU_PID)
                                {
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_GRAPHICS, primaryFWFileEntry));
                                }
                                else
                                {
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_BLUECORE_PATCH, primaryFWFileEntry));
                                }
                            }

                            // Stored so that StartUpdateAsync and GetPreconditionStatusAsync can
                            // tell whether a region chosen later differs from the one on the
                            // device.
                            currentLanguagePackRegionCode = await device.GetLanguagePackRegionAsync(Address.BASE);

                            /* Finally the language pack */
                            FirmwareVersion langPackVersion = await device.GetLanguagePackFirmwareVersionAsync(Address.BASE);

                            // The pack for the selected region is compared, not the pack for the
                            // region on the device. If the vector has no pack for that region,
                            // initialization ends with PC_LANGPAC_REGION_REQUIRED. A queued pack
                            // is also kept in languagePackUpdateTarget.
                            primaryFWFileEntry = buildVector.FindLanguagePack(TargetID.xTARGET_PRIMARY, this.LanguagePackRegion);
                            if (primaryFWFileEntry != null)
                            {
                                if (primaryFWFileEntry.Version != langPackVersion)
                                {
                                    if (fwUpdateModePid.Value == CHIBA_DFU_PID)
                                    {
                                        languagePackUpdateTarget = new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_LANGPACK_UPDATE, primaryFWFileEntry.Filename, "language pack", null);
                                    }
                                    else
                                    {
                                        languagePackUpdateTarget = new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_LANGUAGEPACK, primaryFWFileEntry.Filename, "language pack", null);
                                    }

                                    updateTargetStack.Push(languagePackUpdateTarget);
                                    languagePackTargetAdded = true;
                                }
                            }
                            else
                            {
                                preconditionStatus = PreconditionStatusCode.PC_LANGPAC_REGION_REQUIRED;
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            preconditionStatus = PreconditionStatusCode.PC_REGION_PROBLEM;
                            return;
                        }
                    }

                    /* Evaluate secondary */
                    if (device.HasGnpAddress2)
                    {
                        // Devices with a second address (HasGnpAddress2) carry a secondary image.
                        // Its version is read at Address.SECONDARY, and a failed read counts as
                        // outdated, so the image is queued.
                        switch (fwUpdateModePid.Value)
                        {
                            case DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID:
                                try
                                {
                                    primaryFWVersion = await device.GetGnpFirmwareVersionAsync(Address.SECONDARY);
                                }
                                catch (Exception)
                                {
                                    primaryFWVersion = null;
                                }

                                try
                                {
                                    DeviceType devType = await device.GetDeviceTypeAsync(Address.BASE);
                                    // Only one device type, matched by the group and identifier
                                    // read at Address.BASE, gets the DSPA image queued as
                                    // eTARGET_FW. A failure to read the type gives
                                    // PC_REGION_PROBLEM.
                                    if (devType.Group == 0 && devType.Identifier == 12)
                                    {
                                        FirmwareFile primaryFWFileEntry = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPA).First();
                                        if (primaryFWVersion == null || (primaryFWFileEntry != null && primaryFWFileEntry.Version != primaryFWVersion))
                                        {
                                            updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW, primaryFWFileEntry));
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                    preconditionStatus = PreconditionStatusCode.PC_REGION_PROBLEM;
                                    return;
                                }
                                break;
                            case SCORPIO_DFU_PID:
                            case MARVIN_GARDENS_DFU_PID:
                            case CHIBA_DFU_PID:
                                try
                                {
                                    primaryFWVersion = await device.GetGnpFirmwareVersionAsync(Address.SECONDARY);
                                }
                                catch (Exception)
                                {
                                    primaryFWVersion = null;
                                }

                                FirmwareFile primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_SENSOR).First();
                                if (primaryFWVersion == null || (primaryFWFileEntryA != null && primaryFWFileEntryA.Version != primaryFWVersion))
                                {
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_SENSOR, primaryFWFileEntryA));
                                }
                                break;
                            case MANILA_DFU_PID:
                                try
                                {
                                    primaryFWVersion = await device.GetGnpFirmwareVersionAsync(Address.SECONDARY);
                                }
                                catch (Exception)
                                {
                                    primaryFWVersion = null;
                                }

                                FirmwareFile primaryFWFileEntryB = buildVector.GetFirmwareFiles(TargetID.xTARGET_PRIMARY, SubtargetID.xSUBTARGET_DSPB).First();
                                if (primaryFWVersion == null || (primaryFWFileEntryB != null && primaryFWFileEntryB.Version != primaryFWVersion))
                                {
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR, primaryFWFileEntryB));
                                }
                                break;
                            // DOLPHIN_BASIC_DFU_PID queues nothing for the secondary address.
                            case DOLPHIN_BASIC_DFU_PID:
                                break;
                        }

                        primaryFWVersion = null;
                    }

                    /* Evaluate headset */
                    if (hasDockableHeadset == true)
                    {
                        // The headset version is read at Address.HS_CRADLE. If that fails but the
                        // headset reports as docked, version 0.0.0 is compared against the file
                        // instead. If neither works, the first exception is rethrown to the outer
                        // catch, which sets PC_WORK_PENDING and clears headsetPresent.
                        try
                        {
                            primaryFWVersion = null;
                            try
                            {
                                primaryFWVersion = await device.GetGnpFirmwareVersionAsync(Address.HS_CRADLE);
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    if (await device.IsHeadsetDockedAsync() == true)
                                    {
                                        primaryFWVersion = new FirmwareVersion(0, 0, 0);
                                    }
                                }
                                catch (Exception)
                                {
                                }

                                if (primaryFWVersion == null)
                                {
                                    throw;
                                }
                            }

                            FirmwareFile primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET).First();
                            if (primaryFWFileEntryA != null)
                            {
                                if (primaryFWFileEntryA.Version != primaryFWVersion)
                                {
                                    // MANILA_DFU_PID splits the headset firmware into PS keys, a
                                    // DSPA image and a DSPB image, and all three are queued
                                    // together.
                                    if (fwUpdateModePid.Value == MANILA_DFU_PID)
                                    {
                                        primaryFWFileEntryA = buildVector.GetPsKeys(TargetID.xTARGET_HEADSET).First();
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_PATCH_HEADSET, primaryFWFileEntryA));
                                        primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPA).First();
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_HEADSET, primaryFWFileEntryA));
                                        primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPB).First();
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR_HEADSET, primaryFWFileEntryA));
                                    }
                                    else
                                    {
                                        updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_HEADSET, primaryFWFileEntryA));
                                    }
                                }
                                else if (fwUpdateModePid.Value == MANILA_DFU_PID && updateTargetStack.Count > 0)
                                {
                                    primaryFWFileEntryA = buildVector.GetPsKeys(TargetID.xTARGET_HEADSET).First();
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_PATCH_HEADSET, primaryFWFileEntryA));
                                    primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPA).First();
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_HEADSET, primaryFWFileEntryA));
                                    primaryFWFileEntryA = buildVector.GetFirmwareFiles(TargetID.xTARGET_HEADSET, SubtargetID.xSUBTARGET_DSPB).First();
                                    updateTargetStack.Push(new UpdateTarget(SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR_HEADSET, primaryFWFileEntryA));
                                }
                            }
                            else
                            {
                                // A null headset file entry ends initialization with
                                // PC_FILE_NOT_SUPPORTED.
                                preconditionStatus = PreconditionStatusCode.PC_FILE_NOT_SUPPORTED;
                                return;
                            }
                        }
                        catch (Exception)
                        {
                            preconditionStatus = PreconditionStatusCode.PC_WORK_PENDING;
                            this.headsetPresent = false;   // Assume headset not present on error
                        }
                    }
                }

                // Conclude
                if (updateTargetStack.Count == 0)
                {
                    // In this method isFirmwareUpToDate becomes true only here, when a known
                    // device leaves the stack empty after every comparison; with no device it
                    // stays false.
                    isFirmwareUpToDate = true;
                }
            }

            // Repeated for the device-less path, where fwUpdateModePid came from the recoverable
            // device in the constructor.
            if (!buildVector.IsUsbPidSupported(fwUpdateModePid))
            {
                preconditionStatus = PreconditionStatusCode.PC_INCOMPATIBLE_DEVICE;
                return;
            }

            // Reached only when no step returned early; the final status depends on
            // isFirmwareUpToDate alone.
            preconditionStatus = isFirmwareUpToDate ? PreconditionStatusCode.PC_FW_UP_TO_DATE : PreconditionStatusCode.PC_OK;
        }

        /// <summary>
        /// Native callback after OpenDevice. It stops the 120-second present timeout and
        /// unregisters itself, so it runs once per open. It fails the run when a required headset
        /// is absent; otherwise it drops headset targets if that is allowed and schedules the first
        /// write one second later through startFirmwareUpdateTimer.
        /// </summary>
        private void OnDevicePresent(bool headsetIsPresent)
        {
            timerDevicePresentTimeout.Change(-1, -1);
            sitelFwuApi.SetDevicePresentHandler(null);
            logger.LogDebug("OnDevicePresent, headsetPresent = " + headsetIsPresent.ToString());

            /* During start-up we check if available firmware files in buildVector requires a headset. The results
             * will be assigned to the boolean 'noHeadsetFwInBuildVector' which is false if a headset is required for
             * update. If a headset is required for update and the headset is NOT present, the procedure must fail,
             * since we shouldn't permit firmware updates without a headset (even if all other targets will permit no
             * headset updating).
             */
            this.headsetPresent = headsetIsPresent;

            // Failing requires all four conditions: no headset, headset firmware in the vector,
            // updates without a headset not allowed, and a device that can dock a headset.
            if (!headsetIsPresent && noHeadsetFwInBuildVector == false && AllowNoDockedHeadset == false && hasDockableHeadset == true)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.REQUIRED_INPUT, true, "Headset not docked");
                EnterStateAsync(State.FAILED);
            }
            else
            {
                /* If there's a headset supported by the build vector, but the device doesn't have a headset at the moment and
                 * we are permitted to update without the headset, headset updates are removed from the update list.
                 */
                if (!headsetIsPresent && (noHeadsetFwInBuildVector == true || AllowNoDockedHeadset == true) && hasDockableHeadset == true)
                {
                    updateTargetStack.RemoveHeadsetUpdateTargets();
                }

                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Device detected in firmware update mode");

                startFirmwareUpdateTimer.Change(1000, -1);
            }
        }

        /// <summary>
        /// Native callback for when the device in update mode disappears. It acts only while a
        /// write is under way, or after a completed target while targets remain. Before BootNormal,
        /// EnterState clears the absent handler, so a disappearance during reboot does not reach
        /// here.
        /// </summary>
        private void OnDeviceAbsent()
        {
            logger.LogDebug("OnDeviceAbsent callback from SitelHidFwu DLL. currentState: " + currentState.ToString() + ", updateRetryTimerRunning: " + updateRetryTimerRunning + ", retryCount: " + retryCount + ", retryOnDeviceAbsent: " + retryOnDeviceAbsent);

            if (currentState == State.STARTED || currentState == State.CHECKING || currentState == State.ERASING ||
                    currentState == State.WRITING || currentState == State.VERIFYING || (currentState == State.COMPLETED && updateTargetStack.Count > 0))
            {
                if (updateRetryTimerRunning == true)
                {
                    return;
                }

                // A retry needs a write in flight and retries left. Because of the &&
                // short-circuit, retryCount rises only when retryOnDeviceAbsent is true, and with
                // MAX_RETRIES at 0 the count check fails, so this path reports DEVICE_REMOVED.
                if (retryOnDeviceAbsent == true && ++retryCount <= MAX_RETRIES)
                {
                    logger.LogDebug("Starting updateRetryTimer from OnDeviceAbsent");
                    updateRetryTimer.Change(2000, -1);
                    updateRetryTimerRunning = true;
                    retryOnDeviceAbsent = false;
                }
                else
                {
                    device = null;
                    // The pending first-write timer is cancelled, so StartFirmwareUpdateTimerTick
                    // does not run after the removal.
                    startFirmwareUpdateTimer.Change(-1, -1);

                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DEVICE_REMOVED, true, "Device removed");
                    EnterStateAsync(State.FAILED);
                }
            }
        }

        /// <summary>
        /// Starts EnterState through BeginInvoke on stateTransitionHandler, with no callback and
        /// without waiting for it to finish, so native and timer callbacks can return before the
        /// transition completes.
        /// </summary>
        private void EnterStateAsync(State newState)
        {
            stateTransitionHandler.BeginInvoke(newState, null, null);
        }

        /// <summary>
        /// Central transition handler; FAILED is final, because every later call returns at once.
        /// COMPLETED either writes the next target or, with the stack empty, reboots the device.
        /// REBOOTED tears down the native session and reports completion, and RETRY writes the
        /// current target again. Any other state is only recorded.
        /// </summary>
        private void EnterState(State newState)
        {
            logger.LogDebug("Entering state: " + newState.ToString());

            if (currentState == State.FAILED)
            {
                return;
            }

            currentState = newState;
            switch (newState)
            {
                case State.COMPLETED:
                    // Empty stack: every target has been written, so the run moves on to the
                    // reboot. retryOnDeviceAbsent and the absent handler are cleared first, so the
                    // device vanishing during reboot is not taken as a failure.
                    if (updateTargetStack.Count == 0)
                    {
                        logger.LogDebug("Calling BootNormal");
                        retryOnDeviceAbsent = false;
                        ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Returning device to normal mode");

                        sitelFwuApi.SetDeviceAbsentHandler(null);

                        /* If the device has a secondary image we must start monitoring the attach events before invoking boot normal, since
                         * the earpiece application does not always detect the boot normal command.
                         */
                        if (secondaryImageUpdatePending)
                        {
                            logger.LogDebug("Now waiting for secondary image update.");
                            deviceScanner = deviceScannerFactory.CreateScannerFor(VendorId.Fenlario);
                            deviceScanner.UsbHidDeviceAdded += OnFenlarioUsbHidDeviceAdded;
                            deviceScanner.StartAsync();
                        }

                        System.Threading.Thread.Sleep(1000);

                        sitelFwuApi.BootNormal();
                        /* Recovery may take up to 15-20 seconds (worst case senario), so we need to timeout after 20 seconds */
                        logger.LogDebug("Starting timerRebootTimeout - will fire after 20 seconds if device has not rebooted");
                        // Success is signalled by STATUS_BOOT_NORMAL in OnProgress, which stops
                        // this timer before it fires.
                        timerRebootTimeout.Change(20000, -1);
                    }
                    else
                    {
                        // Next target; a secondary image marks the run so that REBOOTED waits for
                        // the device to come back.
                        currentUpdateTarget = updateTargetStack.Pop();

                        if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_SECONDARY)
                        {
                            secondaryImageUpdatePending = true;
                        }

                        // Before a target whose SubtargetName is bluecore is written, the device
                        // is asked whether its Bluetooth part is present, with MapBluecoreTarget
                        // choosing which target to ask about.
                        if (String.Compare(currentUpdateTarget.SubtargetName, "bluecore", StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            logger.LogDebug("Calling IsBluetoothPresent() for target ID " + MapBluecoreTarget(currentUpdateTarget.TargetId).ToString());
                            if (sitelFwuApi.IsBluetoothPresent(MapBluecoreTarget(currentUpdateTarget.TargetId)) == false)
                            {
                                logger.LogDebug("IsBluetoothPresent() returned false for target " + MapBluecoreTarget(currentUpdateTarget.TargetId).ToString());
                                /* Continue with next target if performance advanced target and bluetooth doesn't enumerate */
                                if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_FW && fwUpdateModePid.Value == DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID)
                                {
                                    currentUpdateTarget = updateTargetStack.Pop();
                                    totalDownloads--;

                                    if (updateTargetStack.Count == 0)
                                    {
                                        EnterStateAsync(State.COMPLETED);
                                        return;
                                    }
                                }
                                else
                                {
                                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Bluetooth target not present");
                                    EnterStateAsync(State.FAILED);
                                }
                            }
                        }

                        System.Threading.Thread.Sleep(1000);

                        logger.LogDebug("Updating " + currentUpdateTarget.TargetName);
                        currentTargetName = currentUpdateTarget.TargetName;

                        // Worked example with totalDownloads 3: after the second pop one target is
                        // left, giving 100 * (3 - 1 - 1) / 3 = 33; after the third pop, 100 * (3 -
                        // 0 - 1) / 3 = 66.
                        overallProgress = 100 * (totalDownloads - updateTargetStack.Count - 1) / totalDownloads;
                        if (ProgressChanged != null)
                        {
                            lastProgressPercent = Math.Max(lastProgressPercent, overallProgress);
                            ProgressChanged(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Updating " + currentUpdateTarget.TargetName);
                        }

                        // Set before each write so that OnDeviceAbsent knows a write was issued.
                        retryOnDeviceAbsent = true;
                        if (sitelFwuApi.FirmwareUpdate(currentUpdateTarget.TargetId, currentUpdateTarget.Filename) == false)
                        {
                            // A refused write of eTARGET_FW on
                            // DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID is not fatal, and the run moves
                            // on as if that target had completed. Any other refused write fails
                            // the run.
                            if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_FW && fwUpdateModePid.Value == DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID)
                            {
                                if (currentState != State.FAILED)
                                {
                                    EnterStateAsync(State.COMPLETED);
                                }
                            }
                            else
                            {
                                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, string.Format("Firmware update of {0} failed", currentTargetName));
                                EnterStateAsync(State.FAILED);
                            }
                        }
                    }
                    break;
                case State.REBOOTED:
                    // With a secondary image pending, the first REBOOTED, entered from
                    // STATUS_BOOT_NORMAL, only records the state. The device-added handler or the
                    // attach timeout later clears the flag and enters REBOOTED again to finish.
                    if (secondaryImageUpdatePending)
                    {
                        return;
                    }
                    currentState = State.DONE;
                    // Handlers are cleared before CloseDevice and Cleanup. Setting sitelFwuApi to
                    // null makes StartFirmwareUpdateTimerTick and UpdateRetryTimerTick return
                    // without work.
                    sitelFwuApi.SetDevicePresentHandler(null);
                    sitelFwuApi.SetDeviceAbsentHandler(null);
                    sitelFwuApi.SetProgressHandler(null);

                    sitelFwuApi.CloseDevice();

                    sitelFwuApi.Cleanup();
                    sitelFwuApi = null;

                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.COMPLETED, true, "Update completed");
                    break;
                case State.RETRY:
                    // Writes the same target again. lastProgressPercent is set back to
                    // overallProgress, so the reported percentage may fall to the start of this
                    // target. Here a refused eTARGET_FW is skipped on any device family, not only
                    // DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID.
                    logger.LogDebug("SitelFirmwareUpdater: Retrying update of " + currentTargetName);
                    if (ProgressChanged != null)
                    {
                        lastProgressPercent = overallProgress;
                        ProgressChanged(overallProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Retrying update of " + currentUpdateTarget.TargetName);
                    }

                    if (sitelFwuApi.FirmwareUpdate(currentUpdateTarget.TargetId, currentUpdateTarget.Filename) == false)
                    {
                        if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_FW)
                        {
                            if (currentState != State.FAILED)
                            {
                                EnterStateAsync(State.COMPLETED);
                            }
                        }
                        else
                        {
                            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, string.Format("Firmware update of {0} failed", currentTargetName));
                            EnterStateAsync(State.FAILED);
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Native progress callback. The check, erase, write and verify phases set currentState
        /// directly and scale the per-target percent into the overall figure. A check or verify
        /// reaching 100 finishes the target through COMPLETED, and any status not listed fails the
        /// run.
        /// </summary>
        private void OnProgress(SitelHidFwuWrapper.Status status, int percent)
        {
            logger.LogDebug(string.Format("OnProgress: status: {0}, percent: {1}", status.ToString(), percent));

            switch (status)
            {
                case SitelHidFwuWrapper.Status.STATUS_CHECK:
                    if (currentState != State.CHECKING)
                    {
                        logger.LogDebug("Checking " + currentTargetName);
                        currentState = State.CHECKING;
                    }

                    if (ProgressChanged != null)
                    {
                        // Example with totalDownloads 3 on the second target (overallProgress 33):
                        // writing at 50 gives 33 + 50 / 3 = 49 with integer division, and Math.Max
                        // prevents a lower figure from appearing after a higher one.
                        int adjustedProgress = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads);
                        lastProgressPercent = adjustedProgress;
                        ProgressChanged(adjustedProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Checking " + currentTargetName);
                    }

                    // Either a check or a verify at 100 percent ends the current target.
                    if (percent == 100)
                    {
                        EnterStateAsync(State.COMPLETED);
                    }
                    break;
                case SitelHidFwuWrapper.Status.STATUS_ERASING:
                    if (currentState != State.ERASING)
                    {
                        logger.LogDebug("Erasing " + currentTargetName);
                        currentState = State.ERASING;
                    }
                    break;
                case SitelHidFwuWrapper.Status.STATUS_WRITING:
                    if (currentState != State.WRITING)
                    {
                        logger.LogDebug("Writing " + currentTargetName);
                        currentState = State.WRITING;
                    }

                    if (ProgressChanged != null)
                    {
                        int adjustedProgress = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads);
                        lastProgressPercent = adjustedProgress;
                        ProgressChanged(adjustedProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Writing " + currentTargetName);
                    }
                    break;
                case SitelHidFwuWrapper.Status.STATUS_VERIFING:
                    if (currentState != State.VERIFYING)
                    {
                        logger.LogDebug("Verifying " + currentTargetName);
                        currentState = State.VERIFYING;
                    }

                    if (ProgressChanged != null)
                    {
                        int adjustedProgress = Math.Max(lastProgressPercent, overallProgress + percent / totalDownloads);
                        lastProgressPercent = adjustedProgress;
                        ProgressChanged(adjustedProgress, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Verifying " + currentTargetName);
                    }

                    if (percent == 100)
                    {
                        EnterStateAsync(State.COMPLETED);
                    }
                    break;
                case SitelHidFwuWrapper.Status.STATUS_BOOT_NORMAL:
                    // The device booted normally, so the reboot timeout is stopped before
                    // REBOOTED.
                    timerRebootTimeout.Change(-1, -1);
                    EnterStateAsync(State.REBOOTED);
                    break;
                case SitelHidFwuWrapper.Status.STATUS_CHECK_MORE:
                case SitelHidFwuWrapper.Status.STATUS_WRITING_MORE:
                    // The device asked for more checking or writing. With MAX_RETRIES at 0 the
                    // count check fails, and the run fails with the status name as its message.
                    if (++retryCount <= MAX_RETRIES)
                    {
                        retryOnDeviceAbsent = false;

                        logger.LogDebug("Starting updateRetryTimer from OnProgress");
                        updateRetryTimer.Change(3000, -1);   // Give it a litle time to boot from application mode to firmware update mode
                        updateRetryTimerRunning = true;
                    }
                    else
                    {
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, status.ToString());
                        EnterStateAsync(State.FAILED);
                    }
                    break;
                case SitelHidFwuWrapper.Status.SLAVE_UPDATING:
                case SitelHidFwuWrapper.Status.SLAVE_UPDATING_CHECK:
                case SitelHidFwuWrapper.Status.SLAVE_UPDATING_CHECK_MORE:
                case SitelHidFwuWrapper.Status.SLAVE_UPDATING_WRITING:
                case SitelHidFwuWrapper.Status.SLAVE_UPDATING_WRITING_MORE:
                    // Any slave-updating status fails the run, with the status name as its
                    // message.
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, status.ToString());
                    EnterStateAsync(State.FAILED);
                    break;
                // These statuses produce no progress report and no state change.
                case SitelHidFwuWrapper.Status.STATUS_IDLE:
                case SitelHidFwuWrapper.Status.STATUS_WAIT:
                case SitelHidFwuWrapper.Status.STATUS_WAIT_FOR_DEVICE:
                case SitelHidFwuWrapper.Status.STATUS_PLEASE_READ:
                case SitelHidFwuWrapper.Status.STATUS_PLEASE_WAIT:
                case SitelHidFwuWrapper.Status.STATUS_DONE:
                    // Currently not supported
                    break;
                default:
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, status.ToString());
                    EnterStateAsync(State.FAILED);
                    break;
            }
        }

        /// <summary>
        /// Re-arms itself every 5 seconds while usbService reports a driver installation in
        /// progress; once none is running, it schedules the first open attempt 4 seconds later.
        /// This polling has no upper limit of its own.
        /// </summary>
        private void DriverInstallationPollTimerTick(object state)
        {
            logger.LogDebug("DriverInstallationPollTimerTick called");

            if (usbService.IsDriverInstallationInProgress() == false)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Detecting device in firmware update mode");

                openDeviceRetryTimer.Change(4000, -1);
            }
            else
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Loading firmware update driver");
                driverInstallationPollTimer.Change(5000, -1);
            }
        }

        /// <summary>
        /// Tries to open the device in update mode every 4 seconds. failedOpenDeviceAttempts is
        /// pre-incremented and compared with 30, so failures 1 to 29 reschedule and the 30th
        /// reports INTERNAL_PROBLEM and stops, about two minutes after the first tick. If the
        /// device is no longer attached after OpenDevice fails, DEVICE_REMOVED is reported without
        /// another try.
        /// </summary>
        private void OpenDeviceRetryTimerTick(object state)
        {
            logger.LogDebug("OpenDeviceRetryTimerTick called");

            if (failedOpenDeviceAttempts == 0)
            {
                // The native present and absent handlers are installed on the first tick only,
                // before OpenDevice is first called.
                sitelFwuApi.SetDevicePresentHandler(OnDevicePresent);
                sitelFwuApi.SetDeviceAbsentHandler(OnDeviceAbsent);
            }

            if (!usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
            {
                if (++failedOpenDeviceAttempts < 30)
                {
                    logger.LogDebug(string.Format("Detecting device in update mode (iteration {0} of {1})", failedOpenDeviceAttempts, 30));

                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Opening device in firmware update mode");

                    openDeviceRetryTimer.Change(4000, -1);
                }
                else
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Max. device open retries reached");
                }
            }
            else
            {
                if (!sitelFwuApi.OpenDevice(VendorId.Fenlario.Value, fwUpdateModePid.Value))
                {
                    if (!usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
                    {
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DEVICE_REMOVED, true, "Device removed");
                    }
                    else if (++failedOpenDeviceAttempts < 30)
                    {
                        logger.LogDebug(string.Format("OpenDevice failed in attempt {0} of {1}", failedOpenDeviceAttempts, 30));
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Opening device in firmware update mode");
                        openDeviceRetryTimer.Change(4000, -1);
                    }
                    else
                    {
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Max. device open retries reached");
                    }
                }
                else
                {
                    /* We don't start the firmware update here because there's a chance that OpenDevice() will invoke OnDevicePresent() after we got a
                     * return code indicating that the operation was successful. Instead just start the timeout timer to verify that the device presentation occurs within reasonable time.
                     */
                    logger.LogDebug("OpenDevice() succeeded - now waiting for DevicePresent callback, timerDevicePresentTimeout is started.");
                    // If OnDevicePresent does not arrive within 120 seconds,
                    // TimerDevicePresentTimeoutTick reports INTERNAL_PROBLEM.
                    timerDevicePresentTimeout.Change(120000, -1);
                }
            }
        }

        /// <summary>
        /// Starts the first write: pops the first target, applies the same secondary-image and
        /// bluecore rules as EnterState(COMPLETED), fixes totalDownloads for the run and calls
        /// FirmwareUpdate. Later targets go through EnterState. It returns without work if the
        /// native session is already gone.
        /// </summary>
        private void StartFirmwareUpdateTimerTick(object state)
        {
            logger.LogDebug("StartFirmwareUpdateTimerTick called");

            if (sitelFwuApi == null)
            {
                return;
            }

            currentUpdateTarget = updateTargetStack.Pop();

            if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_SECONDARY)
            {
                secondaryImageUpdatePending = true;
            }

            if (String.Compare(currentUpdateTarget.SubtargetName, "bluecore", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                logger.LogDebug("Calling IsBluetoothPresent() for target ID " + MapBluecoreTarget(currentUpdateTarget.TargetId).ToString());
                if (sitelFwuApi.IsBluetoothPresent(MapBluecoreTarget(currentUpdateTarget.TargetId)) == false)
                {
                    logger.LogDebug("IsBluetoothPresent() returned false for target " + MapBluecoreTarget(currentUpdateTarget.TargetId).ToString());
                    /* Continue with next target if performance advanced target and bluetooth doesn't enumerate */
                    if (currentUpdateTarget.TargetId == SitelHidFwuWrapper.Target.eTARGET_FW && fwUpdateModePid.Value == DOLPHIN_PERFORMANCE_ADVANCED_DFU_PID)
                    {
                        currentUpdateTarget = updateTargetStack.Pop();

                        if (updateTargetStack.Count == 0)
                        {
                            EnterStateAsync(State.COMPLETED);
                            return;
                        }
                    }
                    else
                    {
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Bluetooth target not present");
                        EnterStateAsync(State.FAILED);
                    }
                }
            }

            overallProgress = 0;
            // Example: with three targets queued, the first pop leaves two, so totalDownloads is 2
            // + 1 = 3. With overallProgress at 0, the first target fills the first third of the
            // bar.
            totalDownloads = updateTargetStack.Count + 1;
            currentTargetName = currentUpdateTarget.TargetName;

            logger.LogDebug("Updating " + currentTargetName);

            // Checked again, because sitelFwuApi can be set to null by REBOOTED or Dispose while
            // this callback runs.
            if (sitelFwuApi == null)
            {
                return;
            }

            retryOnDeviceAbsent = true;
            if (sitelFwuApi.FirmwareUpdate(currentUpdateTarget.TargetId, currentUpdateTarget.Filename) == false)
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Start firmware update failed");
                EnterStateAsync(State.FAILED);
            }
            else
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.IN_PROGRESS, false, "Updating " + currentTargetName);
            }
        }

        /// <summary>
        /// Clears updateRetryTimerRunning first, so a later removal is handled normally, then calls
        /// EnterState directly. It enters RETRY if the device is still attached in update mode;
        /// otherwise it reports DEVICE_REMOVED and enters FAILED.
        /// </summary>
        private void UpdateRetryTimerTick(object state)
        {
            updateRetryTimerRunning = false;
            logger.LogDebug("UpdateRetryTimerTick called");

            if (sitelFwuApi != null)
            {
                if (usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
                {
                    EnterState(State.RETRY);
                }
                else
                {
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DEVICE_REMOVED, true, "Device removed");
                    EnterState(State.FAILED);
                }
            }
        }

        /// <summary>
        /// Reports only. The state is left as it is and the present handler stays registered.
        /// </summary>
        private void TimerDevicePresentTimeoutTick(object state)
        {
            logger.LogDebug("TimerDevicePresentTimeoutTick called");
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Unable to detect device in firmware update mode");
        }

        /// <summary>
        /// Fires 20 seconds after BootNormal unless STATUS_BOOT_NORMAL stopped it. A driver
        /// installation in progress defers the verdict by 5 seconds at a time; otherwise it reports
        /// status UPDATED with the final flag set and leaves the state unchanged.
        /// </summary>
        private void TimerRebootTimeoutTick(object state)
        {
            logger.LogDebug("TimerRebootTimeoutTick called");

            if (usbService.IsDriverInstallationInProgress() == true)
            {
                timerRebootTimeout.Change(5000, -1);
            }
            else
            {
                ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.UPDATED, true, "Device did not reboot to normal mode");
            }
        }

        /// <summary>
        /// No attach response arrived within 5 seconds of sending the attach event, so the wait for
        /// the secondary image is dropped and REBOOTED finishes the run.
        /// </summary>
        private void AttachEventTimeoutTimerTick(object state)
        {
            logger.LogDebug("AttachEventTimeoutTimerTick called");
            logger.LogDebug("No controller detected after boot normal");

            secondaryImageUpdatePending = false;
            EnterStateAsync(State.REBOOTED);
        }

        /// <summary>
        /// Armed for 120 seconds after the attach response and stopped when the device is added
        /// again. If it fires, it only reports INTERNAL_PROBLEM; the state does not change.
        /// </summary>
        private void SecondaryImageUpdateCompletedTimeoutTimerTick(object state)
        {
            logger.LogDebug("SecondaryImageUpdateCompletedTimeoutTimerTick called");
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Update of controller failed");
        }

        /// <summary>
        /// Chooses the target passed to IsBluetoothPresent. DSP base and base patch targets map to
        /// eTARGET_FW_DSP_SENSOR, headset DSP and headset patch targets map to
        /// eTARGET_FW_DSP_SENSOR_HEADSET, and any other target maps to itself.
        /// </summary>
        private SitelHidFwuWrapper.Target MapBluecoreTarget(SitelHidFwuWrapper.Target inputTarget)
        {
            SitelHidFwuWrapper.Target retVal = inputTarget;

            switch (inputTarget)
            {
                case SitelHidFwuWrapper.Target.eTARGET_FW_DSP_BASE:
                case SitelHidFwuWrapper.Target.eTARGET_PATCH_BASE:
                    retVal = SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR;
                    break;

                case SitelHidFwuWrapper.Target.eTARGET_FW_DSP_HEADSET:
                case SitelHidFwuWrapper.Target.eTARGET_PATCH_HEADSET:
                    retVal = SitelHidFwuWrapper.Target.eTARGET_FW_DSP_SENSOR_HEADSET;
                    break;
            }

            return retVal;
        }

        /// <summary>
        /// Scanner handler on the secondary image path. A new HID device counts only if its product
        /// ID is the known device's normal-mode PID or, with no device, if the repository lists a
        /// device with that vendor and product ID whose DFU PID equals fwUpdateModePid. The first
        /// match sends an attach event, and a match after the attach response finishes the run.
        /// </summary>
        private void OnFenlarioUsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            UsbHidDeviceInfo deviceInfo = e.Device;

            logger.LogDebug(string.Format("OnFenlarioUsbHidDeviceAdded: {0}, PID: 0x{1}", deviceInfo.Name, deviceInfo.ProductId));

            if (device != null)
            {
                if (device.NormalModeProductId != deviceInfo.ProductId)
                {
                    return;
                }
            }
            else
            {
                if (!fwuInfoRepository.GetDevices(deviceInfo.VendorId, deviceInfo.ProductId).Any(d => d.DfuProductId.Value == fwUpdateModePid.Value))
                {
                    return;
                }
            }

            /* There seems to be a slight timing issue when the headset is detected and when the
             * USB HID device is opened on the main unit, so we just add a small delay.
             */
            Task.Factory.StartNew(async delegate
            {

                /* Wait one second */
                Thread.Sleep(1000);

                // attachReceived is set by OnGnProtocolEventPacketReceived, so this arrival is the
                // device coming back after its secondary image update.
                if (this.attachReceived)
                {
                    logger.LogDebug("Device detected after controller update.");
                    secondaryImageUpdatePending = false;
                    secondaryImageUpdateCompletedTimeoutTimer.Change(-1, -1);
                    EnterStateAsync(State.REBOOTED);
                }
                else
                {
                    try
                    {
                        // A HID link and a protocol handler are opened on the new device and kept
                        // in fields for Dispose. The attach timeout is armed before sending, so a
                        // response that arrives during the send still finds the timer running and
                        // stops it.
                        hidDevice = new UsbHidDevice(logger, deviceInfo);
                        gnpHandler = new GnProtocolOverUsbHid(logger, hidDevice);
                        gnpHandler.GnProtocolEventPacketReceived += this.OnGnProtocolEventPacketReceived;

                        /* Attach the HEADSET system slave */
                        GnpPacket gnprequest = GnpPacket.CreateEventPacket(DEVICESubcommand.ATTACH_EVENT, Address.BASE,
                        new Raw(new byte[2] { 5, 0 }));

                        this.attachEventTimeoutTimer.Change(5000, -1);

                        await gnpHandler.SendGnProtocolPacketAsync(gnprequest);
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Failed to communicate with device after boot normal.");
                        // A communication failure here reports status UPDATED with the final flag
                        // set, and the state is not changed.
                        ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.UPDATED, true, "Failed to communicate with device after boot normal");
                    }
                }
            });
        }

        /// <summary>
        /// Handles protocol events from the device after BootNormal, on a separate task. DFU events
        /// with first data byte 1 only log the controller phase given by the second byte. The first
        /// matching ATTACH_EVENT stops the attach timeout, sets attachReceived, sends an
        /// ATTACHED_DEVICES write and arms the 120-second completion timeout. Any exception fails
        /// the run.
        /// </summary>
        private void OnGnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs args)
        {
            Task.Factory.StartNew(async delegate
            {

                // Dispose sets gnpHandler to null, so an event that runs after disposal does
                // nothing.
                if (gnpHandler == null)
                {
                    logger.LogDebug("OnGnProtocolEventPacketReceived: device disposed.");
                    return;
                }

                logger.LogDebug("OnGnProtocolEventPacketReceived: " + args.Packet?.ToString());

                try
                {
                    if (args.Packet.Command == Command.DFU)
                    {
                        if (args.Packet.Data != null && args.Packet.Data.Length > 1 && args.Packet.Data[0] == 1)
                        {
                            if (args.Packet.Data[1] == 3)
                            {
                                logger.LogDebug("Erasing controller image");
                            }
                            else if (args.Packet.Data[1] == 4)
                            {
                                logger.LogDebug("Writing controller image");
                            }
                            else if (args.Packet.Data[1] == 2)
                            {
                                logger.LogDebug("Verifying controller image");
                            }
                            else if (args.Packet.Data[1] == 5)
                            {
                                logger.LogDebug("Writing of controller image done");
                            }
                        }
                    }
                    else if (args.Packet.Command == Command.DEVICE && attachReceived == false && args.Packet.Subcommand == DEVICESubcommand.ATTACH_EVENT)
                    {
                        /* Ignore unless we got an attach response with index = GNP_IDENT_TYPE_DESKSTAND (2) and status = ONLINE (3) */
                        if (args.Packet.Data[0] == GNP_IDENT_TYPE_DESKSTAND && args.Packet.Data[1] == 3)
                        {
                            attachEventTimeoutTimer.Change(-1, -1);

                            // Indicate that the system slave is attached
                            attachReceived = true;

                            // Read STATUS_ATTACHED_DEVICES
                            logger.LogDebug("Controller detected after boot normal");

                            GnpPacket gnprequest = GnpPacket.CreateWritePacket(DFUSubcommand.ATTACHED_DEVICES, Address.BASE);
                            await gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(gnprequest);
                            /* Remain in this state and wait for 120 seconds for UPDATING to be reported */
                            this.secondaryImageUpdateCompletedTimeoutTimer.Change(120000, -1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Failed to communicate with device after boot normal.");
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.INTERNAL_PROBLEM, true, "Controller update failed");
                    EnterStateAsync(State.FAILED);
                }
            });
        }
        #region IDisposable Support
        /// <summary>
        /// Disposes all eight timers, clears device and firmwareFile and, if a native session is
        /// still open, unregisters its handlers before CloseDevice and Cleanup. The scanner and
        /// protocol event handlers are detached before the protocol handler and HID device are
        /// disposed, and Delete is called on the build vector. Every step checks for null, so it
        /// also runs when no update was ever started.
        /// </summary>
        public void Dispose()
        {
            logger.LogDebug("Cleanup() called");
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

            updateRetryTimer?.Dispose();
            updateRetryTimer = null;

            attachEventTimeoutTimer?.Dispose();
            attachEventTimeoutTimer = null;

            secondaryImageUpdateCompletedTimeoutTimer?.Dispose();
            secondaryImageUpdateCompletedTimeoutTimer = null;

            device = null;
            firmwareFile = null;

            if (sitelFwuApi != null)
            {
                sitelFwuApi.SetDevicePresentHandler(null);
                sitelFwuApi.SetDeviceAbsentHandler(null);
                sitelFwuApi.SetProgressHandler(null);

                sitelFwuApi.CloseDevice();
                sitelFwuApi.Cleanup();
                sitelFwuApi = null;
            }

            if (deviceScanner != null)
            {
                deviceScanner.UsbHidDeviceAdded -= OnFenlarioUsbHidDeviceAdded;
                deviceScanner = null;
            }

            if (gnpHandler != null)
            {
                gnpHandler.GnProtocolEventPacketReceived -= OnGnProtocolEventPacketReceived;
                gnpHandler.Dispose();
                gnpHandler = null;
            }

            hidDevice?.Dispose();
            hidDevice = null;

            this.buildVector?.Delete();
        }
        #endregion
    }
}
