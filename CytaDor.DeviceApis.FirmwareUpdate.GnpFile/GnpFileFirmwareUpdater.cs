/*
 * Runs a file-based firmware update for one device. The constructor validates the build vector
 * file and records a precondition status. InitializeAsync reads the device's version and serial
 * and opens a protocol connection over the matching USB HID device. StartUpdateAsync or
 * TransferFirmwareAsync then run the steps in the background through currentTask: copy the upgrade
 * file, and, unless only transferring, check for busy and wait for programming. Scanner events go
 * to the current step, progress is mapped to one overall percentage on ProgressChanged, and any
 * failure is logged, starts a recovery step and is reported as an error.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile
{
    public class GnpFileFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable, IFirmwareTransferer
    {
        /// <summary>
        /// Suffix used to find the payload among the build vector's files, and the name the payload
        /// gets on the device.
        /// </summary>
        private const string BINARY_NAME = "upgrade.zip";

        private readonly ILogger logger;
        private readonly IFwuTaskFactory fwuTaskFactory;
        private readonly IGnpFileServiceFactory gnpFileServiceFactory;
        private readonly IUsbDeviceScannerFactory usbDeviceScannerFactory;

        private readonly string firmwareFile;
        private readonly LanvaRen.Address primaryGnpAddress;
        private readonly UsbDeviceInformation.ProductId normalModePid;
        private readonly UsbDeviceInformation.ProductId fwUpdateModePid;
        /// <summary>
        /// Left null when the firmware file is missing or the build vector fails to load; the
        /// status reaches Ok or AlreadyUpToDate only after this entry is found and its file exists.
        /// </summary>
        private readonly FirmwareFile binaryFile;

        private UsbDeviceInformation.SerialNumber serialNumber;
        private readonly IDevice device;

        /// <summary>
        /// Created anew on each start; Dispose cancels it, which ends the copy and programming
        /// steps that hold its token.
        /// </summary>
        private CancellationTokenSource taskController;
        /// <summary>
        /// The step now running; scanner events are forwarded to it, and OnError replaces it with
        /// the recovery step.
        /// </summary>
        private IFwuTask currentTask;
        private UsbDeviceScanning.IUsbDeviceScanner deviceScanner;
        private UsbHidDevices.IUsbHidDevice hidDevice;
        private LanvaRen.IGnProtocol gnpDevice;
        private IGnpFileService gnpFileService;

        /// <summary>
        /// Set by the constructor from the first check that fails; GetPreconditionStatusAsync may
        /// overwrite AlreadyUpToDate with Ok.
        /// </summary>
        private PreconditionStatusCode preconditionStatus;

        public event FirmwareUpdateProgressHandler ProgressChanged;

        internal GnpFileFirmwareUpdater(
            ILogger logger,
            IDevice device,
            string firmwareFile,
            IGnpFileServiceFactory gnpFileServiceFactory,
            IUsbDeviceScannerFactory usbDeviceScannerFactory,
            IFwuTaskFactory fwuTaskFactory)
        {
            this.logger = logger ?? throw new ArgumentNullException(nameof(logger));
            this.device = device ?? throw new ArgumentNullException(nameof(device));
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException(nameof(firmwareFile));
            this.gnpFileServiceFactory = gnpFileServiceFactory ?? throw new ArgumentNullException(nameof(gnpFileServiceFactory));
            this.usbDeviceScannerFactory = usbDeviceScannerFactory ?? throw new ArgumentNullException(nameof(usbDeviceScannerFactory));
            this.fwuTaskFactory = fwuTaskFactory ?? throw new ArgumentNullException(nameof(fwuTaskFactory));

            primaryGnpAddress = device.PrimaryGnpAddress;
            normalModePid = device.NormalModeProductId;
            fwUpdateModePid = device.FirmwareUpdateModeProductId;

            // Each failed check sets a status and returns early, so later fields such as
            // FirmwareFileVersion stay unset.
            if (!File.Exists(firmwareFile))
            {
                preconditionStatus = PreconditionStatusCode.FirmwareFileNotFound;
                return;
            }

            try
            {
                BuildVectorInfo = BuildVectorReader.Load(firmwareFile);
                // EndsWith matches the name as a suffix of the listed file name; when several
                // entries match, FirstOrDefault takes the first.
                binaryFile = BuildVectorInfo.FirmwareFiles.FirstOrDefault(f => f.Filename.EndsWith(BINARY_NAME));
                if (binaryFile == null)
                {
                    throw new Exception($"No {BINARY_NAME} in build vector");
                }
                if (!File.Exists(binaryFile.Filename))
                {
                    throw new Exception($"{binaryFile.Filename} does not exist");
                }
            }
            catch (Exception e)
            {
                logger.LogError(e, "InvalidBuildVector");
                preconditionStatus = PreconditionStatusCode.FirmwareFileInvalid;
                return;
            }

            // Support is checked against the update-mode product ID, not the normal-mode one.
            if (!BuildVectorInfo.IsUsbPidSupported(fwUpdateModePid))
            {
                preconditionStatus = PreconditionStatusCode.DeviceNotSupported;
                return;
            }

            FirmwareFileVersion = BuildVectorInfo.MainVersion;
            preconditionStatus = DeviceFirmwareVersion == FirmwareFileVersion
                ? PreconditionStatusCode.AlreadyUpToDate
                : PreconditionStatusCode.Ok;
        }

        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            // AlreadyUpToDate survives only when SkipSubtargetUpdateIfUpToDate is set; otherwise
            // the field is overwritten with Ok, so later calls also return Ok.
            if (preconditionStatus == PreconditionStatusCode.AlreadyUpToDate && !SkipSubtargetUpdateIfUpToDate)
            {
                preconditionStatus = PreconditionStatusCode.Ok;
            }
            return Task.FromResult(preconditionStatus);
        }

        public UsbDeviceInformation.FirmwareVersion FirmwareFileVersion { get; }
        public UsbDeviceInformation.FirmwareVersion DeviceFirmwareVersion { get; private set; }

        public FwBuildVectorReader.LanguageId LanguageCode { get; set; }
        public FwBuildVectorReader.RegionId LanguagePackRegion { get; set; }
        public FwBuildVectorReader.RegionId TunePackRegion { get; set; }

        public FwBuildVectorReader.FirmwareBuildVector BuildVectorInfo { get; }
        /// <summary>
        /// True only when the versions match and the caller has asked to skip devices that are up
        /// to date.
        /// </summary>
        public bool IsFirmwareUpToDate => DeviceFirmwareVersion == FirmwareFileVersion && SkipSubtargetUpdateIfUpToDate;
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public bool CreateLogFile { get; set; }
        public bool AllowNoDockedHeadset { get; set; }

        /// <summary>
        /// Must run before either start method, because it creates gnpFileService and gnpDevice and
        /// reads the serial number that the programming and recovery steps use.
        /// </summary>
        public async Task InitializeAsync()
        {
            DeviceFirmwareVersion = await device.GetFirmwareVersionAsync().ConfigureAwait(false);
            serialNumber = await device.GetSerialNumberAsync().ConfigureAwait(false);
            
            // The scanner keeps running until Dispose, and its add and remove events are how
            // ProgrammingTask learns that the device has come back.
            deviceScanner = usbDeviceScannerFactory.CreateScannerFor(UsbDeviceInformation.VendorId.Fenlario);
            deviceScanner.UsbHidDeviceAdded += DeviceScanner_UsbHidDeviceAdded;
            deviceScanner.UsbHidDeviceRemoved += DeviceScanner_UsbHidDeviceRemoved;
            await deviceScanner.StartAsync().ConfigureAwait(false);

            // The HID device is the attached one with this device's instance id.
            hidDevice = new UsbHidDevices.UsbHidDevice(logger, deviceScanner.AttachedHidDevices.First(IsSameDevice));
            gnpDevice = new LanvaRen.UsbHid.GnProtocolOverUsbHid(logger, hidDevice);
            gnpFileService = gnpFileServiceFactory.CreateFileService(gnpDevice);
        }

        public Task TransferFirmwareAsync()
        {
            return StartUpdate(transferOnly: true);
        }

        public Task StartUpdateAsync()
        {
            return StartUpdate(transferOnly: false);
        }

        /// <summary>
        /// Returns before any work is done; PerformUpdate runs on the thread pool and reports
        /// completion or failure only through ProgressChanged.
        /// </summary>
        private Task StartUpdate(bool transferOnly)
        {
            taskController = new CancellationTokenSource();
            var token = taskController.Token;
            // Because the token is passed to Task.Run, a token that is already cancelled keeps
            // PerformUpdate from starting.
            Task.Run(() => PerformUpdate(token, transferOnly), token);
            return Task.CompletedTask;
        }

        private async Task PerformUpdate(CancellationToken token, bool transferOnly)
        {
            try
            {
                logger.LogDebug("Copy file to target (task started)");
                currentTask = fwuTaskFactory.CreateCopyFileTask(logger, token, primaryGnpAddress, binaryFile.Filename, BINARY_NAME, gnpFileService);
                await currentTask.Execute(ProgressHandler);
                logger.LogDebug("Copy file to target (task ended)");

                // A transfer-only run reports Complete here, because the progress mapping reports
                // Complete only for a finished programming step.
                if (transferOnly)
                {
                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.Complete, true, "Transfer complete");
                    return;
                }
     
                logger.LogDebug("Detect if device is busy (task started)");
                currentTask = fwuTaskFactory.CreateBusyTask(device, primaryGnpAddress);
                await currentTask.Execute(ProgressHandler);
                logger.LogDebug("Detect if device is busy (task ended)");
                
                logger.LogDebug("Wait for programming of device to complete (task started)");
                // The programming step looks for the normal-mode product ID together with the
                // serial number read during initialization to recognise this unit when it
                // reappears.
                currentTask = fwuTaskFactory.CreateProgrammingTask(logger, token, gnpDevice, primaryGnpAddress, normalModePid, serialNumber);
                await currentTask.Execute(ProgressHandler);
                logger.LogDebug("Wait for programming of device to complete (task ended)");
            }
            catch (FileCorruptedException e)
            {
                OnError(FirmwareUpdateProgressStatus.Error, token, "File was corrupted in transit", e);
            }
            catch (DeviceBusyException e)
            {
                OnError(FirmwareUpdateProgressStatus.Error, token, "Device is busy", e);
            }
            catch (OperationCanceledException e)
            {
                OnError(FirmwareUpdateProgressStatus.Error, token, "Update canceled", e);
            }
            catch (Exception e)
            {
                OnError(FirmwareUpdateProgressStatus.Error, token, "Update failed", e);
            }
        }

        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(120);
        }

        /// <summary>
        /// Forwards removals to the current step, if there is one; errors raised while forwarding
        /// are logged and not passed back to the scanner.
        /// </summary>
        private void DeviceScanner_UsbHidDeviceRemoved(object sender, UsbHidDeviceEventArgs e)
        {
            try
            {
                logger.LogDebug($"{e.Device.Name} with USB device instance ID {e.Device.DeviceInstanceId} removed");
                currentTask?.DeviceRemoved(e.Device);
            }
            catch (Exception err)
            {
                logger.LogError(err, "Error while removing device");
            }
        }

        /// <summary>
        /// Arrivals are forwarded the same way; for ProgrammingTask, this call is what ends its
        /// wait.
        /// </summary>
        private void DeviceScanner_UsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            try
            {
                logger.LogDebug($"{e.Device.Name} with USB device instance ID {e.Device.DeviceInstanceId} added");
                currentTask?.DeviceAdded(e.Device);
            }
            catch (Exception err)
            {
                logger.LogError(err, "Error while adding device");
            }
        }

        /// <summary>
        /// Called from every catch in PerformUpdate: it logs, replaces currentTask with a recovery
        /// step that uses the same token, starts that step, then reports the error with progress 0.
        /// </summary>
        private void OnError(FirmwareUpdateProgressStatus status, CancellationToken token, string errorMessage, Exception e = null)
        {
            try
            {
                logger.LogError(e, errorMessage ?? "");
                currentTask = fwuTaskFactory.CreateRecoverFwuTask(logger, token, primaryGnpAddress, normalModePid, fwUpdateModePid, serialNumber, deviceScanner);
                currentTask.Execute(ProgressHandler);
                ProgressChanged?.Invoke(0, status, true, errorMessage);
            }
            catch (Exception err)
            {
                logger.LogError(err, "Error during recovery");
            }
        }
        
        /* The different tasks complete at different percent of the total (copying at 90% of total,
         * programming 10% of total) so the progressHandler in this class calculates the correct progress
         * for each task.
         */
        private void ProgressHandler(IFwuTask source, int progress, string statusMessage)
        {
            var currentTaskPercent = 0;

            // Example: a copy at 50 maps to 45 and programming at 40 maps to 90 + 4 = 94. The busy
            // check always maps to 90, recovery to 0, and any other source to the initial 0.
            currentTaskPercent = source switch
            {
                CopyFileTask _ => (int)(progress * 90 / 100d),
                ProgrammingTask _ => 90 + (int)(progress * 10 / 100d),
                RecoverTask _ => 0,
                BusyTask _ => 90,
                _ => currentTaskPercent,
            };

            // Only programming at 100 is reported as Complete with the done flag set; a copy at
            // 100 maps to 90 and is still reported as InProgress.
            if (source is ProgrammingTask && progress == 100)
            {
                ProgressChanged?.Invoke(currentTaskPercent, FirmwareUpdateProgressStatus.Complete, true, statusMessage);
            }
            else
            {
                ProgressChanged?.Invoke(currentTaskPercent, FirmwareUpdateProgressStatus.InProgress, false, statusMessage);
            }
        }

        /// <summary>
        /// Unhooks and stops the scanner, cancels any running update, calls Delete on the build
        /// vector and disposes the connections; null checks cover the fields that initialization
        /// never set.
        /// </summary>
        public void Dispose()
        {
            if (deviceScanner != null)
            {
                deviceScanner.UsbHidDeviceAdded -= DeviceScanner_UsbHidDeviceAdded;
                deviceScanner.UsbHidDeviceRemoved -= DeviceScanner_UsbHidDeviceRemoved;
                deviceScanner.Stop();
            }

            taskController?.Cancel();
            taskController?.Dispose();
            BuildVectorInfo?.Delete();
            ((IDisposable)gnpDevice)?.Dispose();
            ((IDisposable)hidDevice)?.Dispose();
        }

        private bool IsSameDevice(UsbDeviceInformation.UsbHidDeviceInfo deviceInfo)
        {
            return device.DeviceInstanceId.Equals(deviceInfo.DeviceInstanceId);
        }
    }
}
