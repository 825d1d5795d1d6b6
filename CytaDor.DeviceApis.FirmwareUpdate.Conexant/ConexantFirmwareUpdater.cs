/*
 * Reads and checks the firmware image during InitializeAsync, then StartUpdateAsync hands it to a
 * download handler and returns at once while the vendor download runs on another thread.
 * InitializeAsync must run first: until it does, the precondition status stays InitializeNotCalled
 * and StartUpdateAsync throws. The start step uses the image bytes, file version and serial number
 * that InitializeAsync stores. After the start, everything, including success and failure, is
 * reported only through ProgressChanged, and its last call passes true as the final flag.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    using System;
    using System.Threading.Tasks;

    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.FwBuildVectorReader;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Updates a Conexant HID device from a single image file, bare or the base firmware file of a
    /// build vector package. The device is addressed by its USB ids and serial number (normal
    /// mode) or its update-mode ids (recovery); after the download it restarts by itself.
    /// </summary>
    public class ConexantFirmwareUpdater : IFirmwareUpdater, IInitializable
    {
        private readonly ILogger logger;
        private readonly DownloadHandlerFactory downloadHandlerFactory;
        private readonly FileDataHandler fileDataHandler;
        private readonly IDevice device;
        private readonly IFwuDevice fwuDevice;
        /// <summary>
        /// Replaced by the base firmware file's name when a .zip package is loaded, and may become
        /// null then.
        /// </summary>
        private string firmwareFile;
        private byte[] image;
        private string serialNumber;
        private PreconditionStatusCode preconditionStatus = PreconditionStatusCode.InitializeNotCalled;
        /// <summary>
        /// Set before the download handler is created, so any second StartUpdateAsync call throws
        /// AlreadyUpdating even when the first download failed.
        /// </summary>
        private bool started;

        internal ConexantFirmwareUpdater(ILogger logger, DownloadHandlerFactory downloadHandlerFactory, FileDataHandler fileDataHandler, IDevice device, string firmwareFile)
            : this(logger, downloadHandlerFactory, fileDataHandler, (IFwuDevice)device, firmwareFile)
        {
            this.device = device;
        }

        internal ConexantFirmwareUpdater(ILogger logger, DownloadHandlerFactory downloadHandlerFactory, FileDataHandler fileDataHandler, IRecoverableDevice device, string firmwareFile)
            : this(logger, downloadHandlerFactory, fileDataHandler, (IFwuDevice)device, firmwareFile)
        {
        }

        private ConexantFirmwareUpdater(ILogger logger, DownloadHandlerFactory downloadHandlerFactory, FileDataHandler fileDataHandler, IFwuDevice device, string firmwareFile)
        {
            this.logger = logger;
            this.downloadHandlerFactory = downloadHandlerFactory;
            this.fileDataHandler = fileDataHandler;
            // A null device passed to either public constructor is caught here, because casting
            // null succeeds and yields null.
            fwuDevice = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public FirmwareVersion FirmwareFileVersion { get; private set; }
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }
        public LanguageId LanguageCode { get; set; }
        public RegionId LanguagePackRegion { get; set; }
        public RegionId TunePackRegion { get; set; }

        /// <summary>
        /// The package the image was taken from; null for a bare image file.
        /// </summary>
        public FirmwareBuildVector BuildVectorInfo { get; private set; }

        /// <summary>
        /// Stays false in recovery mode, where DeviceFirmwareVersion is never read and remains
        /// null.
        /// </summary>
        public bool IsFirmwareUpToDate => DeviceFirmwareVersion != null && DeviceFirmwareVersion == FirmwareFileVersion;
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public bool CreateLogFile { get; set; }
        public bool AllowNoDockedHeadset { get; set; }

        /// <summary>
        /// True only for an updater built from an IRecoverableDevice, since only the IDevice
        /// constructor assigns device.
        /// </summary>
        private bool IsRecovery => device == null;

        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // UpToDate replaces Ok only when all three conditions hold; any failing status from
            // InitializeAsync is returned as it is.
            if (preconditionStatus == PreconditionStatusCode.Ok && IsFirmwareUpToDate && SkipSubtargetUpdateIfUpToDate)
            {
                return Task.FromResult(PreconditionStatusCode.UpToDate);
            }

            return Task.FromResult(preconditionStatus);
        }

        public async Task InitializeAsync()
        {
            if (firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                BuildVectorInfo = BuildVectorReader.Load(firmwareFile);
                // If the package has no base firmware file, firmwareFile becomes null; Read then
                // calls File.Exists(null), which is false, so the status becomes
                // FirmwareFileNotFound.
                firmwareFile = BuildVectorInfo.FindFirmwareFile(TargetID.Base)?.Filename;
            }

            image = fileDataHandler.Read(firmwareFile);
            if (image == null)
            {
                preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
                return;
            }

            // The vendor API returns null for an image it does not accept; a returned string such
            // as "1.2.3" becomes FirmwareVersion 1.2.3 below.
            var version = fileDataHandler.GetVersion(image);
            if (version == null)
            {
                preconditionStatus = PreconditionStatusCode.InvalidFirmwareFile;
                return;
            }

            FirmwareFileVersion = FirmwareVersion.From(new Version(version));
            // In recovery mode there is no normal-mode device to query, so the device version and
            // serial number are left null.
            if (!IsRecovery)
            {
                DeviceFirmwareVersion = await device.GetFirmwareVersionAsync();
                serialNumber = (await device.GetSerialNumberAsync(device.PrimaryGnpAddress)).Value;
            }

            preconditionStatus = PreconditionStatusCode.Ok;
        }

        /// <summary>
        /// Returns once the download has started; progress, the end and failures are reported
        /// through ProgressChanged.
        /// </summary>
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

            started = true;
            // Recovery uses the update-mode product id; a normal device is addressed by its
            // normal-mode product id together with its serial number.
            var productId = IsRecovery ? fwuDevice.FirmwareUpdateModeProductId : fwuDevice.NormalModeProductId;
            // The vendor id is the recoverable device's update-mode vendor id when fwuDevice is
            // one, and Fenlario otherwise.
            var vendorId = fwuDevice is IRecoverableDevice recoverable ? recoverable.FirmwareUpdateModeVendorId : VendorId.Fenlario;
            var handler = downloadHandlerFactory.Create(vendorId.Value, productId.Value, serialNumber);

            ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.InProgress, false, "Downloading firmware");
            // The download task is not awaited; its continuation maps a faulted task to
            // WriteFailed and otherwise passes the vendor result on to OnDownloadEnded.
            _ = handler.DownloadAsync(image, percent =>
                    ProgressChanged?.Invoke(percent, FirmwareUpdateProgressStatus.Transferring, false, "Downloading firmware"))
                .ContinueWith(t => OnDownloadEnded(t.IsFaulted ? ConexantResult.WriteFailed : t.Result));
        }

        private void OnDownloadEnded(ConexantResult result)
        {
            // Runs on the continuation's thread, so ProgressChanged handlers cannot count on being
            // called on the thread that started the update.
            logger.LogDebug($"Conexant download ended: {result}");
            // Every branch passes true as the final flag; Success reports 100 percent and every
            // other result reports 0.
            switch (result)
            {
                case ConexantResult.Success:
                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Ended, true, "Update completed");
                    break;
                case ConexantResult.DeviceNotFound:
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.DeviceRemoved, true, "Device not found");
                    break;
                case ConexantResult.DeviceBusy:
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.PreconditionsNotFulfilled, true, "Device busy with another update");
                    break;
                default:
                    ProgressChanged?.Invoke(0, FirmwareUpdateProgressStatus.UpdateFailed, true, $"Firmware download failed: {result}");
                    break;
            }
        }

        public TimeSpan GetMaxUpdateTimeout() => TimeSpan.FromMinutes(10);

        public void Dispose()
        {
            // Calls Delete on the loaded package; nothing is done for a bare image file.
            BuildVectorInfo?.Delete();
        }
    }
}
