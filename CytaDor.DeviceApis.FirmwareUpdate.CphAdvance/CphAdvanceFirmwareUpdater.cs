/*
 * InitializeAsync creates the DFU engine wrapper, registers OnProgress and OnCompleted on it and
 * validates the file; StartUpdateAsync needs an Ok status, so it only proceeds after a successful
 * InitializeAsync. StartUpdateAsync switches the base to DFU mode if it is not there yet, then
 * starts RunDfuAsync without awaiting it. RunDfuAsync waits for the single CSR device and starts
 * reconfiguration; from there each engine completion callback starts the next step, using
 * runningOperation to know which step ended. Errors thrown before RunDfuAsync reach the caller;
 * later outcomes are reported only through ProgressChanged.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.CphAdvance
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
    using CytaDor.DeviceApis.FwBuildVectorReader;
    using CytaDor.DeviceApis.UsbDeviceInformation;
    using CytaDor.DeviceApis.UsbDeviceScanning;
    using CytaDor.DeviceApis.UsbHidDevices;

    using DfuEngineWrapper;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Updates the BlueCore of a CphAdvance base: the base is switched to DFU mode over GN protocol
    /// on its HID interface (InternalDevice), then CSR's DFU engine reconfigures, downloads the
    /// .dfu file (bare or the base firmware file of a build vector package) and manifests it. The
    /// base does not return to normal mode by itself, so the update ends when the manifest step
    /// completes.
    /// </summary>
    public class CphAdvanceFirmwareUpdater : IFirmwareUpdater, IInitializable
    {
        /// <summary>
        /// Detection polls at most 60 times and pauses one second after each miss, so the base gets
        /// roughly a minute to appear in DFU mode.
        /// </summary>
        private const int DfuModeDetectionIntervalMs = 1000;
        private const int DfuModeDetectionMaxTries = 60;

        private readonly ILogger logger;
        private readonly IUsbService usbService;
        private readonly IUsbDeviceScannerFactory deviceScannerFactory;
        private readonly IDevice device;
        private string firmwareFile;
        /// <summary>
        /// Optional; invoked once when the base has been detected in DFU mode, before the engine
        /// opens it.
        /// </summary>
        private readonly Action dfuModeAction;
        /// <summary>
        /// Used both to check the .dfu file's product id and to detect the base in DFU mode.
        /// </summary>
        private readonly ProductId fwUpdateModePid;

        private DfuApi dfuApi;
        private PreconditionStatusCode preconditionStatus = PreconditionStatusCode.InitializeNotCalled;
        /// <summary>
        /// Set by Start before each engine step; OnCompleted switches on this field, not on the
        /// operation the callback reports, to choose the next step.
        /// </summary>
        private DfuOperation runningOperation;
        private bool started;

        public CphAdvanceFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IDevice device, string firmwareFile)
            : this(logger, usbService, deviceScannerFactory, device, firmwareFile, null)
        {
        }

        public CphAdvanceFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IDevice device, string firmwareFile, Action dfuModeAction)
        {
            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.dfuModeAction = dfuModeAction;
            fwUpdateModePid = device.FirmwareUpdateModeProductId;
        }

        /// <summary>
        /// A recoverable device is already in DFU mode; it is updated from there.
        /// </summary>
        public CphAdvanceFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IRecoverableDevice device, string firmwareFile)
        {
            // This constructor leaves device and dfuModeAction null, so no device version is read
            // and IsFirmwareUpToDate stays false. StartUpdateAsync then fails in EnterDfuModeAsync
            // if the base is not already in DFU mode.
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            fwUpdateModePid = device.FirmwareUpdateModeProductId;
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public FirmwareVersion FirmwareFileVersion { get; private set; }
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }
        public LanguageId LanguageCode { get; set; }
        public RegionId LanguagePackRegion { get; set; }
        public RegionId TunePackRegion { get; set; }

        /// <summary>
        /// The package the .dfu file was taken from; null for a bare .dfu file.
        /// </summary>
        public FirmwareBuildVector BuildVectorInfo { get; private set; }

        public bool IsFirmwareUpToDate => DeviceFirmwareVersion != null && DeviceFirmwareVersion == FirmwareFileVersion;
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public bool CreateLogFile { get; set; }
        public bool AllowNoDockedHeadset { get; set; }

        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // Reports SubtargetUpToDate only when all three conditions hold; any other status from
            // InitializeAsync is returned unchanged.
            if (preconditionStatus == PreconditionStatusCode.Ok && IsFirmwareUpToDate && SkipSubtargetUpdateIfUpToDate)
            {
                return Task.FromResult(PreconditionStatusCode.SubtargetUpToDate);
            }

            return Task.FromResult(preconditionStatus);
        }

        public async Task InitializeAsync()
        {
            // The delegates are set before any engine step starts, so all progress and completions
            // of the update arrive at OnProgress and OnCompleted.
            dfuApi = new DfuApi();
            dfuApi.SetProgressDelegate(OnProgress);
            dfuApi.SetCompletedDelegate(OnCompleted);

            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                BuildVectorInfo = BuildVectorReader.Load(firmwareFile);
                // A package without a base firmware file leaves firmwareFile null;
                // File.Exists(null) is false, so validation returns FirmwareFileNotFound.
                firmwareFile = BuildVectorInfo.FindFirmwareFile(TargetID.Base)?.Filename;
            }

            preconditionStatus = ValidateDfuFile();
            // The device version is read even when validation failed; it stays null for a
            // recoverable device.
            if (device != null)
            {
                DeviceFirmwareVersion = await device.GetFirmwareVersionAsync();
            }
        }

        /// <summary>
        /// The file must be a .dfu file for this product's DFU id, and its comment must start with
        /// "1 " and the version, as for the other CSR updaters.
        /// </summary>
        private PreconditionStatusCode ValidateDfuFile()
        {
            // The checks run in order and the first failure is returned. Example: the comment "1
            // 3.12.0 release" splits into "1", "3.12.0" and "release" and gives version 3.12.0.
            // The comment "1 " passes the prefix test but leaves an empty second part, so TryParse
            // fails with InvalidVersionInDfuComment. The comment "2 3.12.0" gives
            // MissingVersionInDfuComment.
            string comment = "";
            int vendorId = 0, productId = 0, version = 0;
            if (!System.IO.File.Exists(firmwareFile))
            {
                return PreconditionStatusCode.FirmwareFileNotFound;
            }

            if (!dfuApi.IsDFUFileValid(firmwareFile, ref comment, ref vendorId, ref productId, ref version))
            {
                return PreconditionStatusCode.InvalidDfuFile;
            }

            // The product id must be the DFU-mode one, not the normal-mode id of the base.
            if (vendorId != VendorId.Fenlario.Value || productId != fwUpdateModePid.Value)
            {
                return PreconditionStatusCode.IncorrectDfuFile;
            }

            var parts = comment.Split(' ');
            if (!comment.StartsWith("1 ") || parts.Length < 2)
            {
                return PreconditionStatusCode.MissingVersionInDfuComment;
            }

            if (!Version.TryParse(parts[1], out var fileVersion))
            {
                return PreconditionStatusCode.InvalidVersionInDfuComment;
            }

            FirmwareFileVersion = FirmwareVersion.From(fileVersion);
            return PreconditionStatusCode.Ok;
        }

        public async Task StartUpdateAsync()
        {
            if (started)
            {
                throw new PreconditionNotSatisfiedException(PreconditionStatusCode.AlreadyUpdating);
            }

            var status = await GetPreconditionStatusAsync();
            if (status != PreconditionStatusCode.Ok)
            {
                throw new PreconditionNotSatisfiedException(status);
            }

            // Set before switching modes, so a later call throws AlreadyUpdating even when the
            // switch throws.
            started = true;
            // A base already in DFU mode, as in recovery, skips the HID command.
            if (!IsInDfuMode())
            {
                await EnterDfuModeAsync();
            }

            // Not awaited: StartUpdateAsync returns once the switch command is sent, and the DFU
            // steps report only through ProgressChanged.
            _ = Task.Run(RunDfuAsync);
        }

        private bool IsInDfuMode() => usbService.IsAttached(VendorId.Fenlario, fwUpdateModePid);

        /// <summary>
        /// Sends the DFU command through the base's HID interface, found among the attached HID
        /// devices by the device's instance id.
        /// </summary>
        private async Task EnterDfuModeAsync()
        {
            if (device == null)
            {
                throw new FirmwareUpdateFailedException("No compatible device found");
            }

            // The scanner is disposed once the lookup and command are done; the base is matched to
            // its HID entry by DeviceInstanceId.
            using (var scanner = deviceScannerFactory.CreateScannerFor(VendorId.Fenlario))
            {
                await scanner.StartAsync();
                var hidDeviceInfo = scanner.AttachedHidDevices.FirstOrDefault(d => d.DeviceInstanceId.Equals(device.DeviceInstanceId))
                    ?? throw new FirmwareUpdateFailedException("No compatible device found");

                // Any exception from opening the HID device or sending the command is wrapped
                // here; the not-found exception above is thrown before this block and so is not
                // wrapped.
                try
                {
                    using (var hidDevice = new UsbHidDevice(logger, hidDeviceInfo))
                    using (var internalDevice = new InternalDevice(logger, hidDevice))
                    {
                        await internalDevice.EnterFwUpdateModeAsync();
                    }
                }
                catch (Exception ex)
                {
                    throw new FirmwareUpdateFailedException("Enter firmware update mode command failed", ex);
                }
            }

            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.InProgress, false, "Switching device to firmware update mode");
        }

        /// <summary>
        /// Waits for the base in DFU mode, then starts the DFU engine's reconfigure step; the
        /// completion handler chains download and manifest.
        /// </summary>
        private async Task RunDfuAsync()
        {
            string dfuDevice = null;
            // Each pass lists the engine devices whose names start with "CSR". More than one ends
            // the update, because the base cannot be told apart from the others. Exactly one is
            // taken, which ends the loop, but only if the USB service also sees the DFU product
            // id; otherwise the pass waits one second.
            for (int tries = 0; tries < DfuModeDetectionMaxTries && dfuDevice == null; tries++)
            {
                var devices = dfuApi.GetAvailableDevices().Where(name => name.StartsWith("CSR")).ToArray();
                if (devices.Length > 1)
                {
                    Fail(FirmwareUpdateProgressStatus.PreconditionsNotFulfilled, "Multiple devices in firmware update mode");
                    return;
                }

                if (devices.Length == 1 && IsInDfuMode())
                {
                    dfuDevice = devices[0];
                }
                else
                {
                    await Task.Delay(DfuModeDetectionIntervalMs);
                }
            }

            if (dfuDevice == null)
            {
                Fail(FirmwareUpdateProgressStatus.UpdateFailed, "Device not detected in firmware update mode");
                return;
            }

            dfuModeAction?.Invoke();
            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.InProgress, false, "Device detected in firmware update mode");

            // A failed CreateUSB ends the update before any engine step starts.
            if (!dfuApi.CreateUSB(dfuDevice))
            {
                Fail(FirmwareUpdateProgressStatus.UpdateFailed, "CreateUSB() failed");
                return;
            }

            Start(DfuOperation.Reconfigure, () => dfuApi.StartReconfigure());
        }

        /// <summary>
        /// runningOperation is set before start() so OnCompleted can tell which step finished; a
        /// false return from start() ends the update with UpdateFailed and a message such as
        /// "StartDownload() failed".
        /// </summary>
        private void Start(DfuOperation operation, Func<bool> start)
        {
            runningOperation = operation;
            if (!start())
            {
                Fail(FirmwareUpdateProgressStatus.UpdateFailed, $"Start{operation}() failed");
            }
        }

        /// <summary>
        /// Only download progress is forwarded with its percent; VerifyImage is shown at 100
        /// percent, and progress of other operations is ignored.
        /// </summary>
        private void OnProgress(DfuState state, DfuResultCode result, DfuOperation operation, int bytesDone, int bytesTotal, int percent)
        {
            if (operation == DfuOperation.Download)
            {
                ProgressChanged?.Invoke(percent, FirmwareUpdateProgressStatus.Transferring, false, "Downloading firmware");
            }
            else if (operation == DfuOperation.VerifyImage)
            {
                ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Verifying, false, "Verifying firmware");
            }
        }

        private void OnCompleted(DfuState state, DfuResultCode result, DfuOperation operation)
        {
            // A non-success result of any step ends the update; only DeviceRemoved keeps its own
            // status, and every other code becomes UpdateFailed.
            if (result != DfuResultCode.Success)
            {
                Fail(result == DfuResultCode.DeviceRemoved ? FirmwareUpdateProgressStatus.DeviceRemoved : FirmwareUpdateProgressStatus.UpdateFailed,
                    $"{operation} failed: {result}");
                return;
            }

            // Success of Reconfigure starts Download, success of Download starts Manifest, and
            // success of Manifest reports the final Ended; any other value of runningOperation
            // does nothing.
            switch (runningOperation)
            {
                case DfuOperation.Reconfigure:
                    Start(DfuOperation.Download, () => dfuApi.StartDownload(firmwareFile));
                    break;
                case DfuOperation.Download:
                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.InProgress, false, "Download complete; starting firmware");
                    Start(DfuOperation.Manifest, () => dfuApi.StartManifest());
                    break;
                case DfuOperation.Manifest:
                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Ended, true, "Update completed");
                    break;
            }
        }

        /// <summary>
        /// Every failure report carries 0 percent and true for the final flag, and its message is
        /// logged at debug level.
        /// </summary>
        private void Fail(FirmwareUpdateProgressStatus status, string message)
        {
            logger.LogDebug(message);
            ProgressChanged?.Invoke(0, status, true, message);
        }

        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMinutes(30);

        /// <summary>
        /// dfuApi is set to null after disposal, so a second Dispose does not dispose it again.
        /// </summary>
        public void Dispose()
        {
            dfuApi?.Dispose();
            dfuApi = null;
            BuildVectorInfo?.Delete();
        }
    }
}
