/*
 * Runs a firmware update over the CSR DFU engine as a small state machine driven by engine
 * callbacks and a polling timer. InitializeAsync must run first: it reads the device's version,
 * product ID and language, creates the DfuApi with its three callbacks, picks the DFU file (from a
 * zip build vector when given one) and sets preconditionStatus. StartUpdateAsync then checks that
 * status and either reuses a CSR device already in DFU mode or asks the device to enter update
 * mode and polls for it every 5 seconds. Once the engine is attached, OnCompleted moves the update
 * from reconfigure through download to manifest. Progress and errors reach callers only through
 * ProgressChanged.
 */
using System;
using System.IO;
using System.Linq;
using DfuEngineWrapper;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.DeviceAbstractions;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.UsbDeviceInformation;
using static CytaDor.DeviceApis.UsbDeviceInformation.VendorId;

namespace CytaDor.DeviceApis.FirmwareUpdate.Csr
{
    /// <summary>
    /// Updates firmware using the CSR DFU protocol
    /// </summary>
    public class CsrFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
    {
        /// <summary>
        /// Compared with the update-mode product ID in InitializeAsync to decide whether the
        /// language code may be read.
        /// </summary>
        private const int FENLARIO_MOTION_DFU_PID = 0x94A;

        /// <inheritdoc/>
        public event FirmwareUpdateProgressHandler ProgressChanged;

        private IDevice device;
        private readonly ILogger logger;
        private readonly IUsbService usbService;
        private string firmwareFile;
        private FirmwareBuildVector buildVector;
        private DfuApi csrDfuApi;
        /// <summary>
        /// When set, IsFirmwareUpToDate is always false, and the timer invokes it once the device
        /// shows up in DFU mode, ignoring any exception it throws.
        /// </summary>
        private readonly Action dfuModeAction;
        private PreconditionStatusCode preconditionStatus;
        /// <summary>
        /// Set only in StartUpdateAsync; it makes OnCompleted go straight from reconfigure to
        /// manifest without downloading.
        /// </summary>
        private bool skipDownloadPhase;
        /// <summary>
        /// True only while a language-specific file is in use, so StartUpdateAsync re-resolves the
        /// file for the LanguageCode set at that time.
        /// </summary>
        private bool checkLanguageIsPresentInBuildVector;
        private ProductId fwUpdateModePid;
        private LanguageId currentLanguageCode;
        /// <summary>
        /// Counts polling ticks that did not find the device; reset at each StartUpdateAsync.
        /// </summary>
        private int dfuModeDetectionRetryCount;
        private int lastProgressPercent;
        /// <summary>
        /// Records the numeric engine result of the last failed completion.
        /// </summary>
        private int lastCsrErrorCode;
        private DfuOperation lastOperation;
        /// <summary>
        /// Created unstarted in InitializeAsync and armed as a one-shot 5-second timer with
        /// Change(5000, -1).
        /// </summary>
        private System.Threading.Timer timerDfuDeviceDetection;
        /// <summary>
        /// Starts as Ready, the first enum member, and only InitializeAsync sets it back to Ready.
        /// </summary>
        private CsrDfuState currentState;

        internal CsrFirmwareUpdater(
            ILogger logger,
            IUsbService usbService,
            IDevice device,
            string firmwareFile)
            : this(
                  logger,
                  usbService,
                  device,
                  firmwareFile,
                  null)
        {
        }

        /// <summary>
        /// This overload never assigns the device field, so InitializeAsync skips the device reads
        /// and PutDeviceInDfuMode fails; the update can go ahead only when a device is already in
        /// DFU mode.
        /// </summary>
        internal CsrFirmwareUpdater(
            ILogger logger,
            IUsbService usbService,
            IRecoverableDevice device,
            string firmwareFile)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.logger = logger;
            this.usbService = usbService;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));

            fwUpdateModePid = device.FirmwareUpdateModeProductId;
        }

        internal CsrFirmwareUpdater(
            ILogger logger,
            IUsbService usbService,
            IDevice device,
            string firmwareFile,
            Action dfuModeAction)
        {
            this.logger = logger;
            this.usbService = usbService;
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.dfuModeAction = dfuModeAction;
        }

        /// <inheritdoc/>
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // SubtargetUpToDate is kept only when the caller asked to skip up-to-date targets;
            // otherwise the stored status is downgraded to Ok so the update goes ahead.
            if (preconditionStatus == PreconditionStatusCode.SubtargetUpToDate &&
                !SkipSubtargetUpdateIfUpToDate)
            {
                preconditionStatus = PreconditionStatusCode.Ok;
            }

            return Task.FromResult(preconditionStatus);
        }

        /// <inheritdoc/>
        public FirmwareVersion FirmwareFileVersion { get; private set; }

        /// <inheritdoc/>
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }

        private LanguageId languageCode;

        /// <inheritdoc/>
        public LanguageId LanguageCode
        {
            get { return languageCode; }
            // The status is re-evaluated only from NoFirmwareFileForThisLanguage, Ok or
            // SubtargetUpToDate; other errors stay. For example, from
            // NoFirmwareFileForThisLanguage, choosing a language the build vector has a file for
            // gives Ok, or SubtargetUpToDate if the versions match.
            set
            {
                languageCode = value;
                if (preconditionStatus == PreconditionStatusCode.NoFirmwareFileForThisLanguage)
                {
                    if (buildVector != null &&
                                           buildVector.FirmwareFiles.WithLanguage(LanguageCode).Any())
                    {
                        preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.SubtargetUpToDate : PreconditionStatusCode.Ok;
                    }
                }
                else if (preconditionStatus == PreconditionStatusCode.Ok || preconditionStatus == PreconditionStatusCode.SubtargetUpToDate)
                {
                    preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.SubtargetUpToDate : PreconditionStatusCode.Ok;
                }
            }
        }

        /// <inheritdoc/>
        public RegionId LanguagePackRegion { get; set; }

        /// <inheritdoc/>
        public RegionId TunePackRegion { get; set; }

        /// <inheritdoc/>
        public FirmwareBuildVector BuildVectorInfo => buildVector;

        /// <summary>
        /// Ready comes from InitializeAsync and Started from StartUpdateAsync. StartReconfigure is
        /// set after CreateUSB, StartDownload and StartManifest by OnCompleted, and Done at the
        /// end.
        /// </summary>
        private enum CsrDfuState
        {
            Ready,
            Started,
            StartReconfigure,
            StartDownload,
            StartManifest,
            Done,
        }

        /// <inheritdoc/>
        public bool IsFirmwareUpToDate
        {
            get
            {
                // A missing version on either side, such as when no device was read, counts as not
                // up to date.
                if (DeviceFirmwareVersion is null ||
                    FirmwareFileVersion is null)
                {
                    return false;
                }

                if (dfuModeAction != null)
                {
                    // Always allow to update no matter what firmware version we have,
                    // so we have a chance to put the headset into testmode.
                    return false;
                }

                // When both languages are known and differ, the update is forced even if the
                // versions match; a null device language skips this check.
                if (currentLanguageCode != null && LanguageCode != null &&
                    (currentLanguageCode != LanguageCode))
                {
                    return false;
                }

                // Uses FirmwareVersion's equality operator.
                return DeviceFirmwareVersion == FirmwareFileVersion;
            }
        }

        /// <inheritdoc/>
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }

        /// <inheritdoc/>
        public bool CreateLogFile { get; set; }

        /// <inheritdoc/>
        public bool AllowNoDockedHeadset { get; set; }

        /// <inheritdoc/>
        public async Task StartUpdateAsync()
        {
            // The counters are reset for each attempt so that progress throttling and retries
            // start fresh.
            dfuModeDetectionRetryCount = 0;
            lastProgressPercent = 0;
            lastOperation = default(DfuOperation);

            // A second call without a new InitializeAsync fails here with the
            // InvalidDeviceFwVersion code.
            if (currentState != CsrDfuState.Ready)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.InvalidDeviceFwVersion);
            }

            // The state changes before the precondition checks below, so a failed check still
            // needs InitializeAsync before a retry.
            currentState = CsrDfuState.Started;

            // LanguageCode may have changed since initialization, so the file is looked up again.
            // ValidateDfuFile throws on a bad file and refreshes FirmwareFileVersion from the DFU
            // comment before the status is recomputed.
            if (checkLanguageIsPresentInBuildVector && buildVector != null)
            {
                FirmwareFile firmwareFile = buildVector.FindFirmwareFile(TargetID.Link2BT, LanguageCode) ??
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.NoFirmwareFileForThisLanguage);

                this.firmwareFile = firmwareFile.Filename;
                ValidateDfuFile(this.firmwareFile);
                preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.SubtargetUpToDate : PreconditionStatusCode.Ok;
            }

            if (preconditionStatus == PreconditionStatusCode.SubtargetUpToDate && !SkipSubtargetUpdateIfUpToDate)
            {
                preconditionStatus = PreconditionStatusCode.Ok;
            }

            // Any status other than Ok aborts, including SubtargetUpToDate when skipping was
            // requested.
            if (preconditionStatus != PreconditionStatusCode.Ok)
            {
                throw new PreconditionNotSatisfiedException(preconditionStatus);
            }

            // With a DFU mode action IsFirmwareUpToDate is always false, so matching versions are
            // compared directly here. The download is then skipped, but reconfigure and manifest
            // still run.
            if (dfuModeAction != null &&
                DeviceFirmwareVersion != null &&
                FirmwareFileVersion != null)
            {
                if (SkipSubtargetUpdateIfUpToDate &&
                    DeviceFirmwareVersion == FirmwareFileVersion)
                {
                    skipDownloadPhase = true;
                }
            }

            await EnsureDeviceIsInDfuMode();
        }

        private async Task EnsureDeviceIsInDfuMode()
        {
            var connectedDevices = GetCsrDevicesInDfuMode();
            // Exactly one CSR device in DFU mode is reused, several are refused, and none means
            // the device must be switched over.
            if (connectedDevices.Length == 1)
            {
                StartUpdateIfAttachedInDfuMode(connectedDevices[0]);
            }
            else if (connectedDevices.Length > 1)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.MultipleDevicesInDfuMode);
            }
            else
            {
                await PutDeviceInDfuMode();
            }
        }

        /// <summary>
        /// Only engine device names beginning with "CSR" count here; the timer tick uses the
        /// unfiltered list.
        /// </summary>
        private string[] GetCsrDevicesInDfuMode() => csrDfuApi.GetAvailableDevices().Where(name => name.StartsWith(@"CSR")).ToArray();
        private void StartUpdateIfAttachedInDfuMode(string deviceName)
        {
            // The DFU-mode device is accepted only if USB shows the vendor ID with this updater's
            // update-mode product ID.
            if (!usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
            {
                throw new FirmwareUpdateFailedException(@"Another device is in firmware update mode");
            }

            logger.LogDebug($"The device with PID {fwUpdateModePid} is already in DFU mode");

            if (!csrDfuApi.CreateUSB(deviceName))
            {
                throw new FirmwareUpdateFailedException(@"CreateUSB() failed");
            }

            // The state must be set before StartReconfigure, because the completion callback
            // switches on it to choose the next step.
            currentState = CsrDfuState.StartReconfigure;
            if (!csrDfuApi.StartReconfigure())
            {
                throw new FirmwareUpdateFailedException(@"StartReconfigure() failed");
            }

            ProgressChanged?.Invoke(
                0,
                FirmwareUpdateProgressStatus.InProgress,
                false,
                @"Device detected in firmware update mode");
        }

        private async Task PutDeviceInDfuMode()
        {
            if (device is null)
            {
                throw new FirmwareUpdateFailedException(@"No compatible device found");
            }

            try
            {
                // Any failure is rethrown as FirmwareUpdateFailedException, and the original
                // exception is dropped.
                await device.EnterFwUpdateModeAsync();
            }
            catch (Exception)
            {
                throw new FirmwareUpdateFailedException(@"Enter firmware update mode command failed");
            }

            ProgressChanged?.Invoke(
                 0,
                 FirmwareUpdateProgressStatus.InProgress,
                 false,
                 @"Switching device to firmware update mode");

            // A period of -1 makes the timer fire once; each tick re-arms it if polling should
            // continue.
            timerDfuDeviceDetection.Change(5000, -1);
        }

        /// <inheritdoc/>
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30);
        }

        /// <inheritdoc/>
        public async Task InitializeAsync()
        {
            // Resetting the state here is what allows StartUpdateAsync to run again.
            currentState = CsrDfuState.Ready;
            checkLanguageIsPresentInBuildVector = false;

            // Returning early leaves csrDfuApi and the timer unset; the non-Ok status then stops
            // StartUpdateAsync before either is used.
            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
                return;
            }

            if (device != null)
            {
                // This read is outside the try, so its exceptions reach the caller instead of
                // becoming CommunicationError.
                DeviceFirmwareVersion = await device.GetFirmwareVersionAsync();

                try
                {
                    // The language code is read only if the device supports it, and either the PID
                    // differs from the constant or the version is at least 1.41.0. For example,
                    // that PID at version 1.40 skips the read, which leaves currentLanguageCode
                    // null.
                    fwUpdateModePid = device.FirmwareUpdateModeProductId;

                    // Because the MOTION in DFU mode fetch the versions from the main firmware
                    // (and does not support bt language code), we avoid reading language code
                    // if we are talking to a device in DFU mode with firmware version < 1.41.
                    if (device.SupportsLanguageCode &&
                        (fwUpdateModePid.Value != FENLARIO_MOTION_DFU_PID ||
                         DeviceFirmwareVersion.Version.CompareTo(new Version(1, 41, 0)) >= 0))
                    {
                        currentLanguageCode = await device.GetLanguageCodeAsync(device.PrimaryGnpAddress);
                    }
                }
                catch (Exception)
                {
                    preconditionStatus = PreconditionStatusCode.CommunicationError;
                    return;
                }
            }

            // The callbacks are registered before any engine operation so that every started,
            // progress and completed event is seen.
            csrDfuApi = new DfuApi();
            csrDfuApi.SetStartedDelegate(OnStarted);
            csrDfuApi.SetProgressDelegate(OnProgress);
            csrDfuApi.SetCompletedDelegate(OnCompleted);

            // If firmware file is a zip, check that it contains the build vector resource file
            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Any load failure is reported as CorruptedZipFile.
                    buildVector = BuildVectorReader.Load(firmwareFile);
                }
                catch (Exception e)
                {
                    logger.LogError(e, "BuildVectorReader.Load exception.");

                    preconditionStatus = PreconditionStatusCode.CorruptedZipFile;
                    return;
                }

                // Fetch main version
                FirmwareFileVersion = buildVector.MainVersion;

                FirmwareFile fi = null;
                // Lookup order: the language-specific Link2BT file for EnglishUS, then a common
                // Link2BT_NoLang file with no language, then any Link2BT file.
                if (buildVector.HasLanguageSpecificFirmwareFiles)
                {
                    checkLanguageIsPresentInBuildVector = true;
                    // Setting the property also runs its setter, which may re-evaluate
                    // preconditionStatus.
                    LanguageCode = LanguageId.EnglishUS;

                    fi = buildVector.FindFirmwareFile(TargetID.Link2BT, LanguageCode);

                    if (fi != null)
                    {
                        // An invalid file records its error and is dropped, so the lookup falls
                        // through to the common file.
                        GetDfuFileValidationError(fi.Filename).WhenSome(missingPrecondition =>
                        {
                            preconditionStatus = missingPrecondition;
                            fi = null;
                        });
                    }
                }

                // We don't use language specific file. We try to fetch common file which exists
                if (fi == null)
                {
                    fi = buildVector.GetFirmwareFiles(TargetID.Link2BT_NoLang).FirstOrDefault(file => file.Language == null);

                    if (fi != null && GetDfuFileValidationError(fi.Filename).TryGet(out var missingPrecondition))
                    {
                        preconditionStatus = missingPrecondition;
                        fi = null;
                    }
                    else if (fi != null)
                    {
                        // With a valid common file, StartUpdateAsync does not look up a language
                        // file again.
                        checkLanguageIsPresentInBuildVector = false;
                    }
                }

                // If common files doesn't exist, fetch any file for the valid target ID
                // Update version information
                if (fi == null)
                {
                    // This last-resort file is not validated here; the final check below covers
                    // it.
                    fi = buildVector.FindFirmwareFile(TargetID.Link2BT);
                }

                if (fi == null)
                {
                    preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
                    return;
                }

                // Modify firmwareFile path to actually extract embedded file
                firmwareFile = fi.Filename;
            }

            timerDfuDeviceDetection = new System.Threading.Timer(TimerDfuDeviceDetectionTick);

            // SomeOr returns the validation error, or else runs the lambda, which stores and
            // returns Ok or SubtargetUpToDate. A valid final file therefore replaces any error
            // recorded during the lookups above.
            preconditionStatus = GetDfuFileValidationError(firmwareFile).SomeOr(
                               () => preconditionStatus = IsFirmwareUpToDate ? PreconditionStatusCode.SubtargetUpToDate : PreconditionStatusCode.Ok);
        }

        /// <returns>
        /// <c>Option.None</c> if the DFU file is OK, else the precondition status code corresponding
        /// to the reason the DFU file is not OK
        /// </returns>
        private Option<PreconditionStatusCode> GetDfuFileValidationError(string dfuFilename)
        {
            // These locals are filled by reference from the engine's file check.
            string comment = "";
            int vendorId = 0;
            int productId = 0;
            int version = 0;

            if (!csrDfuApi.IsDFUFileValid(dfuFilename, ref comment, ref vendorId, ref productId, ref version))
            {
                return Option.Some(PreconditionStatusCode.InvalidDfuFile);
            }

            logger.LogDebug($"DFU file vendor ID: 0x{vendorId:X04}, product ID: 0x{productId:X04}");
            logger.LogDebug($"DFU file comment: {comment}");

            // The file must target the Fenlario vendor ID and the update-mode PID taken from the
            // device.
            if (Fenlario.Value != vendorId ||
                fwUpdateModePid.Value != productId)
            {
                return Option.Some(PreconditionStatusCode.IncorrectDfuFile);
            }

            // The comment must start with "1 " and have a version as its second word. For example,
            // "1 1.41.0 x" gives version 1.41.0, while "1 " splits into two parts with an empty
            // version and ends as InvalidVersionInDfuComment.
            string[] parts = comment.Split(' ');

            if (!comment.StartsWith("1 ") || parts.Length < 2)
            {
                return Option.Some(PreconditionStatusCode.MissingVersionInDfuComment);
            }

            try
            {
                Version v = new Version(parts[1]);
                // As a side effect, a valid file sets FirmwareFileVersion to the version in its
                // comment.
                FirmwareFileVersion = FirmwareVersion.From(v);
            }
            catch (Exception)
            {
                return Option.Some(PreconditionStatusCode.InvalidVersionInDfuComment);
            }

            return Option.None<PreconditionStatusCode>();
        }

        /// <summary>
        /// Throwing form of the validation, used by StartUpdateAsync.
        /// </summary>
        private void ValidateDfuFile(string dfuFilename)
        {
            GetDfuFileValidationError(dfuFilename)
                .WhenSome(missingPrecondition => throw new PreconditionNotSatisfiedException(missingPrecondition));
        }

        private void OnStarted(DfuState state, DfuResultCode result, DfuOperation operation)
        {
            logger.LogDebug($"CsrFirmwareUpdater.OnStarted: state: {state}, result: {result}, operation: {operation}");
        }

        /// <summary>
        /// Events dropped by the throttle do not update lastOperation or lastProgressPercent. For
        /// example, after 40% of the same operation, 42% is dropped and 43% is reported, while 100%
        /// or a new operation always passes.
        /// </summary>
        private void OnProgress(DfuState state, DfuResultCode result, DfuOperation operation, int bytesDone, int bytesTotal, int percent)
        {
            logger.LogDebug($"CsrFirmwareUpdater.OnProgress: state: {state}, result: {result}, operation: {operation}, percent: {percent}");

            // Always show the first and last progress events, and throttle others to intervals of 3%.
            if (operation == lastOperation &&
                percent != 100 &&
                Math.Abs(percent - lastProgressPercent) < 3)
            {
                return;
            }

            if (operation == DfuOperation.VerifyImage)
            {
                ProgressChanged?.Invoke(
                    percent,
                    FirmwareUpdateProgressStatus.InProgress,
                    false,
                    @"Verifying firmware");
            }
            else if (operation == DfuOperation.Download &&
                     currentState == CsrDfuState.StartDownload &&
                     bytesTotal != 0)
            {
                ProgressChanged?.Invoke(
                    percent,
                    FirmwareUpdateProgressStatus.InProgress,
                    false,
                    @"Updating firmware");
            }

            lastOperation = operation;
            lastProgressPercent = percent;
        }

        private void OnCompleted(DfuState state, DfuResultCode result, DfuOperation operation)
        {
            logger.LogDebug($"CsrFirmwareUpdater.OnCompleted: state: {state}, result: {result}, operation: {operation}");

            // On failure the state is not advanced, so no further engine step is started and the
            // error event ends the update.
            if (result != DfuResultCode.Success)
            {
                lastCsrErrorCode = (int)result;

                ProgressChanged?.Invoke(
                    0,
                    FirmwareUpdateProgressStatus.Error,
                    true,
                    @"Update failed");
                return;
            }

            switch (currentState)
            {
                default:
                    break;
                case CsrDfuState.StartReconfigure:
                    // When the download is skipped, reconfigure is followed directly by manifest.
                    if (skipDownloadPhase)
                    {
                        currentState = CsrDfuState.StartManifest;

                        if (!csrDfuApi.StartManifest())
                        {
                            ProgressChanged?.Invoke(
                               0,
                               FirmwareUpdateProgressStatus.Error,
                               true,
                               @"StartManifest() failed");
                            break;
                        }

                        ProgressChanged?.Invoke(
                            100,
                            FirmwareUpdateProgressStatus.InProgress,
                            false,
                            @"Returning device to normal mode");
                    }
                    else
                    {
                        // The state is set before the call so that the download's completion
                        // advances to manifest.
                        currentState = CsrDfuState.StartDownload;

                        if (!csrDfuApi.StartDownload(firmwareFile))
                        {
                            ProgressChanged?.Invoke(
                               0,
                               FirmwareUpdateProgressStatus.Error,
                               true,
                               @"StartDownload() failed");
                        }
                    }
                    break;
                case CsrDfuState.StartDownload:
                    // The state is set before StartManifest so that its completion reaches the
                    // Done branch.
                    currentState = CsrDfuState.StartManifest;
                    if (!csrDfuApi.StartManifest())
                    {
                        ProgressChanged?.Invoke(
                           0,
                           FirmwareUpdateProgressStatus.Error,
                           true,
                           @"StartManifest() failed");
                        break;
                    }

                    ProgressChanged?.Invoke(
                        100,
                        FirmwareUpdateProgressStatus.InProgress,
                        false,
                        @"Returning device to normal mode");
                    break;
                case CsrDfuState.StartManifest:
                    currentState = CsrDfuState.Done;

                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Finished, true, @"Update completed");
                    break;
            }
        }

        /// <summary>
        /// Runs on a timer thread. Ticks while a driver is installing re-arm the timer without
        /// counting a retry, so the wait can run longer than 11 ticks.
        /// </summary>
        private void TimerDfuDeviceDetectionTick(object state)
        {
            logger.LogDebug("TimerDfuDeviceDetectionTick called");

            if (usbService.IsDriverInstallationInProgress())
            {
                ProgressChanged?.Invoke(
                          0,
                          FirmwareUpdateProgressStatus.InProgress,
                          false,
                          @"Loading firmware update driver");
            }
            else
            {
                if (usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid))
                {
                    // Unlike GetCsrDevicesInDfuMode, this list is not filtered, and its first
                    // entry is used.
                    string[] connectedDevices = csrDfuApi.GetAvailableDevices();
                    if (connectedDevices != null &&
                        connectedDevices.Length > 0)
                    {
                        ProgressChanged?.Invoke(
                                  0,
                                  FirmwareUpdateProgressStatus.InProgress,
                                  false,
                                  @"Device detected in firmware update mode");

                        // The action runs before CreateUSB, and a failure in it does not stop the
                        // update.
                        if (dfuModeAction != null)
                        {
                            logger.LogDebug("Invoking DFU mode action");
                            try
                            {
                                dfuModeAction();
                            }
                            catch (Exception)
                            {
                                // Ignore
                            }
                        }

                        if (!csrDfuApi.CreateUSB(connectedDevices[0]))
                        {
                            ProgressChanged?.Invoke(
                               0,
                               FirmwareUpdateProgressStatus.Error,
                               true,
                               @"CreateUSB() failed");
                            return;
                        }

                        // The state is set before reconfigure for the same reason as in
                        // StartUpdateAsync.
                        currentState = CsrDfuState.StartReconfigure;
                        if (!csrDfuApi.StartReconfigure())
                        {
                            ProgressChanged?.Invoke(
                               0,
                               FirmwareUpdateProgressStatus.Error,
                               true,
                               @"StartReconfigure() failed");
                            return;
                        }

                        logger.LogDebug("Download started");

                        // Returning here leaves the timer unarmed; the engine callbacks drive the
                        // update from now on.
                        return;
                    }
                }

                dfuModeDetectionRetryCount++;

                // After the initial arming, ticks come about every 5 seconds, so without driver
                // delays the 11th failed tick, about 55 seconds in, ends polling with an error.
                if (dfuModeDetectionRetryCount > 10)
                {
                    logger.LogDebug("Device detection in FW update mode timeout");

                    ProgressChanged?.Invoke(
                          0,
                          FirmwareUpdateProgressStatus.Error,
                          true,
                          @"Device not detected in firmware update mode");

                    return; // We cannot do anything more, so we quit
                }
            }

            // Re-arms the one-shot timer for the next check in 5 seconds.
            timerDfuDeviceDetection.Change(5000, -1);
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // The timer is disposed first so no tick runs against the fields cleared below.
            timerDfuDeviceDetection?.Dispose();
            timerDfuDeviceDetection = null;

            device = null;
            firmwareFile = null;
            csrDfuApi = null;

            buildVector?.Delete();
        }
    }
}
