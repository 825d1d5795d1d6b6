/*
 * Runs a firmware update as a timer-guarded state machine. The device is reached over the GN
 * protocol on USB HID and is told to accept a file. It then re-enumerates in firmware-update mode,
 * exposes a mass storage drive that receives the firmware file, and detaches and reattaches twice
 * more before its final attach. InitializeAsync must run first: it starts the device scanner,
 * opens the device, reads its serial number and versions, and sets the precondition status.
 * Scanner add/remove events move the shared state field forward, and each ChangeState arms a
 * per-state deadline whose expiry reports failure.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FirmwareUpdate.MassStorage;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbHidDevices;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.QualcommHid
{
    public class QualcommHidFirmwareUpdater : IFirmwareUpdater, IDisposable, IInitializable
    {
        /// <summary>
        /// Deadlines for each wait state, in milliseconds as ChangeState passes them to
        /// Timer.Change. The non-recovery path arms all seven in turn:
        /// 60000+120000+10000+120000+120000+900000+120000 = 1450000 ms, about 24 minutes, with each
        /// deadline measured from its own state change.
        /// </summary>
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_BEFORE_EJECT_TIMEOUT = 60000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_BEFORE_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT = 10000;
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT = 120000;
        const int WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT = 900000;
        const int WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT = 120000;
        /// <summary>
        /// Period of the progress timer: each 5000 ms tick raises the reported percentage by one.
        /// </summary>
        const int FAKE_PROGRESS_POLL_TIMEOUT = 5000;
        readonly ILogger logger = null;
        readonly IUsbService usbService = null;
        readonly IUsbDeviceScannerFactory deviceScannerFactory = null;
        readonly string firmwareFile = null;
        readonly IFwuDevice device = null;
        readonly int normalModePid;
        readonly int primaryGnpAddress;
        /// <summary>
        /// Created in InitializeAsync. Its add/remove events drive most state changes, and Dispose
        /// unsubscribes and releases it.
        /// </summary>
        IUsbDeviceScanner deviceScanner = null;
        /// <summary>
        /// Set when the mass-storage wait expires and the drive with the device's serial number is
        /// found. Its copy events feed OnFileCopyProgress and OnFileCopyComplete.
        /// </summary>
        IMassStorageDevice massStorageDeviceToUpdate = null;
        /// <summary>
        /// Serial number read during InitializeAsync. Each re-enumerated HID device must match it
        /// before the update moves on, and the mass storage drive is looked up by it.
        /// </summary>
        SerialNumber gnpSerialNumber;
        int fwUpdateModePid;
        /// <summary>
        /// Set only on the non-recovery path of InitializeAsync, where it is logged and used to
        /// choose the precondition status.
        /// </summary>
        bool isFirmwareUpToDate = false;
        /// <summary>
        /// One-shot deadline timer: ChangeState arms it with the new state's timeout and no period.
        /// Its tick treats expiry as a failure, except in WaitingForMassStorageDevice, where expiry
        /// starts the copy.
        /// </summary>
        Timer stateChangeDetectionTimer = null;
        Timer fakeProgressTimer = null;
        /// <summary>
        /// Current step of the update. StartUpdateAsync, the scanner event handlers and the timer
        /// callback all read and write it.
        /// </summary>
        FwUpdateStates state;
        /// <summary>
        /// Overall percentage reported by the progress timer. It continues from where the copy
        /// progress ends.
        /// </summary>
        int fakeProgressCounter;
        /// <summary>
        /// Last FWU_STATE the device reported through GN protocol events. In recovery,
        /// StartUpdateAsync uses it to choose where the state machine resumes.
        /// </summary>
        DeviceFwuState deviceFwuState;

        private PreconditionStatusCode preconditionStatus;
        /// <summary>
        /// Returns the status computed in InitializeAsync. An UpToDate result is overwritten with
        /// PreconditionsOk if SkipSubtargetUpdateIfUpToDate has been turned off since, and later
        /// calls keep returning PreconditionsOk even if the flag is set again.
        /// </summary>
        public Task<PreconditionStatusCode> GetPreconditionStatusAsync()
        {
            if (preconditionStatus == PreconditionStatusCode.UpToDate && !SkipSubtargetUpdateIfUpToDate)
            {
                preconditionStatus = PreconditionStatusCode.PreconditionsOk;
            }
            return Task.FromResult(preconditionStatus);
        }

        public FirmwareVersion FirmwareFileVersion { get; private set; }
        public FirmwareVersion DeviceFirmwareVersion { get; private set; }
        public LanguageId LanguageCode { get; set; }
        public RegionId LanguagePackRegion { get; set; }
        public RegionId TunePackRegion { get; set; }
        public FirmwareBuildVector BuildVectorInfo { get; set; }
        /// <summary>
        /// True only when the two versions compare equal and skipping is enabled. In recovery,
        /// DeviceFirmwareVersion is null.
        /// </summary>
        public bool IsFirmwareUpToDate => (DeviceFirmwareVersion == FirmwareFileVersion) && SkipSubtargetUpdateIfUpToDate;
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public bool CreateLogFile { get; set; }
        public bool AllowNoDockedHeadset { get; set; }
        UsbHidDevice hidDevice = null;
        GnProtocolOverUsbHid gnpDevice = null;
        public event FirmwareUpdateProgressHandler ProgressChanged;

        /// <summary>
        /// Builds an updater for a device running in normal mode. Both product ids come from the
        /// device. The timers are created stopped and are armed later by ChangeState and the copy
        /// steps.
        /// </summary>
        internal QualcommHidFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IDevice device, string firmwareFile)
        {
            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException("firmwareFile");
            this.device = device ?? throw new ArgumentNullException("device");
            normalModePid = this.device.NormalModeProductId.Value;
            fwUpdateModePid = this.device.FirmwareUpdateModeProductId.Value;
            // The address is cast to byte, so only its low 8 bits are kept; for example, 0x101
            // becomes 0x01.
            primaryGnpAddress = (byte)device.PrimaryGnpAddress;
            stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);
            fakeProgressTimer = new Timer(FakeProgressTimerTick);
            // Progress starts at 20 because file-copy progress covers 0 to 20 percent, and the
            // timer counts on from there.
            fakeProgressCounter = 20;
        }

        /// <summary>
        /// Builds an updater for a device already in firmware-update mode. The GN protocol address
        /// is fixed at 0x01 and normalModePid stays 0, so the final attach check relies on
        /// IsRecovery instead of the product id.
        /// </summary>
        internal QualcommHidFirmwareUpdater(ILogger logger, IUsbService usbService, IUsbDeviceScannerFactory deviceScannerFactory, IRecoverableDevice recoverableDevice, string firmwareFile)
        {
            this.logger = logger;
            this.usbService = usbService;
            this.deviceScannerFactory = deviceScannerFactory;
            this.firmwareFile = firmwareFile ?? throw new ArgumentNullException("firmwareFile");
            device = recoverableDevice ?? throw new ArgumentNullException("recoverableDevice");
            primaryGnpAddress = 0x01;
            fwUpdateModePid = recoverableDevice.FirmwareUpdateModeProductId.Value;
            stateChangeDetectionTimer = new Timer(StateChangeDetectionTimerTick);
            fakeProgressTimer = new Timer(FakeProgressTimerTick);
            fakeProgressCounter = 20;
        }

        /// <summary>
        /// Selects the recovery path throughout: no package pre-check, no device version read, and
        /// StartUpdateAsync resumes from the device's reported FWU state.
        /// </summary>
        bool IsRecovery => device is IRecoverableDevice;

        /// <summary>
        /// Must complete before StartUpdateAsync. Scanner handlers are attached before the scanner
        /// starts, so no add or remove is missed. It then loads the build vector, opens the device,
        /// and fills in the serial number, versions and precondition status. Throws
        /// NoConnectedDeviceException when no matching HID device is attached.
        /// </summary>
        public async Task InitializeAsync()
        {
            deviceScanner = deviceScannerFactory.CreateScannerFor(VendorId.Fenlario);
            deviceScanner.UsbHidDeviceAdded += DeviceScanner_FenlarioUsbHidDeviceAdded;
            deviceScanner.UsbHidDeviceRemoved += DeviceScanner_FenlarioUsbHidDeviceRemoved;
            await deviceScanner.StartAsync();
            BuildVectorInfo = BuildVectorReader.Load(firmwareFile);
            // Opening the device also sends the attach event, so from here on FWU_STATE events can
            // set deviceFwuState.
            CreateGnpHidDevice();

            if (hidDevice == null)
            {
                throw new NoConnectedDeviceException("No connected device found.");
            }
            if (!IsRecovery)
            {
                // Only a normal-mode device is asked to pre-check the package, and any failure
                // propagates to the caller.
                await GnpUpdateFromFileWriteAsync(gnpDevice, FwuStep.PRE_CHECK_PACKAGE);
            }
            gnpSerialNumber = await GnpIdentIdReadAsync(gnpDevice);

            FirmwareFileVersion = await hidDevice.ReadFileVersionAsync(firmwareFile);
            if (IsRecovery)
            {
                logger.LogDebug("Firmware recovery, device firmware version read not required.");
                DeviceFirmwareVersion = null;
            }
            else
            {
                DeviceFirmwareVersion = await hidDevice.ReadLastFileVersionAsync(2);
                // IsRecovery is false in this branch, so this reduces to the version comparison.
                isFirmwareUpToDate = !IsRecovery && (DeviceFirmwareVersion == FirmwareFileVersion);
                logger.LogDebug(string.Format("Firmware update, device firmware version read OK: {0}", DeviceFirmwareVersion));
            }
            logger.LogDebug(string.Format("Firmware file version: {0}", FirmwareFileVersion));
            logger.LogDebug(string.Format("Firmware up to date: {0}", isFirmwareUpToDate));

            // UpToDate is reported only for a normal device with skipping enabled and equal
            // versions; every other case yields PreconditionsOk.
            if ((!IsRecovery) && SkipSubtargetUpdateIfUpToDate)
            {
                preconditionStatus = isFirmwareUpToDate ? PreconditionStatusCode.UpToDate : PreconditionStatusCode.PreconditionsOk;
            }
            else
            {
                preconditionStatus = PreconditionStatusCode.PreconditionsOk;
            }
        }

        /// <summary>
        /// Opens the first attached HID device that is the target. A device given as IDevice
        /// matches by instance id; otherwise a recoverable device matches the first entry with the
        /// firmware-update product id. If nothing matches, hidDevice stays null and InitializeAsync
        /// throws.
        /// </summary>
        void CreateGnpHidDevice()
        {
            foreach (UsbHidDeviceInfo deviceInfo in deviceScanner.AttachedHidDevices)
            {
                if ((device is IDevice dev) &&
                    deviceInfo.DeviceInstanceId.Equals(dev.DeviceInstanceId))
                {
                    CreateGnpHidDevice(deviceInfo);
                    break;
                }
                else if ((device is IRecoverableDevice) &&
                         (deviceInfo.ProductId.Value == fwUpdateModePid))
                {
                    CreateGnpHidDevice(deviceInfo);
                    break;
                }
            }
        }

        /// <summary>
        /// Stops both timers before disposing them, so no callback rearms them. Then it detaches
        /// the scanner handlers, disposes the GN/HID pair and deletes the loaded build vector.
        /// </summary>
        public void Dispose()
        {
            if (stateChangeDetectionTimer != null)
            {
                stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                stateChangeDetectionTimer.Dispose();
                stateChangeDetectionTimer = null;
            }
            if (fakeProgressTimer != null)
            {
                fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                fakeProgressTimer.Dispose();
                fakeProgressTimer = null;
            }
            if (deviceScanner != null)
            {
                deviceScanner.UsbHidDeviceAdded -= DeviceScanner_FenlarioUsbHidDeviceAdded;
                deviceScanner.UsbHidDeviceRemoved -= DeviceScanner_FenlarioUsbHidDeviceRemoved;
                deviceScanner = null;
            }
            ClearGnpHidDevice();
            BuildVectorInfo?.Delete();
        }

        /// <summary>
        /// For a normal device, arms the detach-before-eject deadline and then sends ACCEPT_FILE.
        /// The state is set first, so a removal arriving while the write is pending is already
        /// expected. For recovery, it only picks the starting state from deviceFwuState and
        /// returns, leaving scanner events and timers to carry the rest. Every failure, including
        /// the up-to-date refusal, is rethrown wrapped in FirmwareUpdateFailedException.
        /// </summary>
        public async Task StartUpdateAsync()
        {
            try
            {
                if (!IsRecovery && IsFirmwareUpToDate && SkipSubtargetUpdateIfUpToDate)
                {
                    throw new PreconditionNotSatisfiedException(PreconditionStatusCode.UpToDate);
                }
                else if (IsRecovery)
                {
                    // MainProcFwuStarted resumes at the detach-after-eject wait with progress
                    // ticking. CoFwuProcStarted jumps to the last detach wait. Any other value
                    // waits for the mass storage drive, whose deadline tick starts the copy after
                    // 10000 ms.
                    if (deviceFwuState == DeviceFwuState.MainProcFwuStarted)
                    {
                        ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterEject, WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT);
                        fakeProgressTimer.Change(FAKE_PROGRESS_POLL_TIMEOUT, FAKE_PROGRESS_POLL_TIMEOUT);
                    }
                    else if (deviceFwuState == DeviceFwuState.CoFwuProcStarted)
                    {
                        ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate, WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT);
                        fakeProgressTimer.Change(FAKE_PROGRESS_POLL_TIMEOUT, FAKE_PROGRESS_POLL_TIMEOUT);
                    }
                    else
                    {
                        ChangeState(FwUpdateStates.WaitingForMassStorageDevice, WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT);
                    }
                    return;
                }

                ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject, WAITING_FOR_HID_DEVICE_TO_DETACH_BEFORE_EJECT_TIMEOUT);
                await GnpUpdateFromFileWriteAsync(gnpDevice, FwuStep.ACCEPT_FILE);
            }
            catch (Exception ex)
            {
                throw new FirmwareUpdateFailedException("Could not switch device into mass storage mode", ex);
            }
        }

        /// <summary>
        /// Fixed upper bound of 30 minutes, above the roughly 24 minutes that the seven per-state
        /// deadlines add up to.
        /// </summary>
        public TimeSpan GetMaxUpdateTimeout()
        {
            return TimeSpan.FromMinutes(30);
        }

        /// <summary>
        /// Reacts only in the three attach-wait states, doing its work on a thread-pool task. That
        /// task reads the serial number over a temporary connection. Only if product id and serial
        /// match the expected step does it open the lasting connection and advance the state. A
        /// device that doesn't match is closed and ignored, leaving the deadline timer to decide.
        /// </summary>
        void DeviceScanner_FenlarioUsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            UsbHidDeviceInfo deviceInfo = e.Device;

            if ((state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject) ||
                (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject) ||
                (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate))
            {
                Task.Run(async () =>
                {
                    try
                    {
                        logger.LogDebug(string.Format("Fenlario USB HID device (PID = {0}, SN = {1}, DeviceInstanceId = {2}) added in state {3}", deviceInfo.ProductId, deviceInfo.SerialNumber, deviceInfo.DeviceInstanceId, state));
                        // Waits 2 s, then polls up to ten times at 5 s each while drivers install,
                        // at most 50 s more.
                        Thread.Sleep(2000);
                        int attempts = 0;
                        int maxAttempts = 10;
                        // attempts++ is evaluated only while installation is in progress; attempts
                        // 0 through 9 pass, so the loop sleeps at most ten times.
                        while (usbService.IsDriverInstallationInProgress() && attempts++ < maxAttempts)
                        {
                            logger.LogDebug(string.Format("Driver installation in progress... In state {0}", state));
                            Thread.Sleep(5000);
                        }
                        // The temporary objects are disposed at the end of these using blocks
                        // whether or not this device matches.
                        using (UsbHidDevice tempHidDevice = new UsbHidDevice(logger, deviceInfo))
                        {
                            using (GnProtocolOverUsbHid tempGnpDevice = new GnProtocolOverUsbHid(logger, tempHidDevice))
                            {
                                SerialNumber serialNumber = await GnpIdentIdReadAsync(tempGnpDevice);
                                // The update-mode device reappearing with the same serial after
                                // ACCEPT_FILE becomes the target, and the mass-storage wait
                                // begins.
                                if ((state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject) &&
                                    (deviceInfo.ProductId.Value == fwUpdateModePid) &&
                                    (serialNumber == gnpSerialNumber))
                                {
                                    CreateGnpHidDevice(deviceInfo);
                                    ChangeState(FwUpdateStates.WaitingForMassStorageDevice, WAITING_FOR_MASS_STORAGE_DEVICE_TIMEOUT);
                                }
                                else if ((state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject) &&
                                         (deviceInfo.ProductId.Value == fwUpdateModePid) &&
                                         (serialNumber == gnpSerialNumber))
                                {
                                    CreateGnpHidDevice(deviceInfo);
                                    // After the eject cycle the device stays in update mode. The
                                    // next wait, for it to detach, has the longest deadline:
                                    // 900000 ms, or 15 minutes.
                                    ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate, WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT);
                                }
                                else if ((state == FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate) &&
                                         (IsRecovery || (deviceInfo.ProductId.Value == normalModePid)) &&
                                         (serialNumber == gnpSerialNumber))
                                {
                                    fakeProgressTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                    stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                                    logger.LogDebug("Update complete.");
                                    ProgressChanged?.Invoke(100, FirmwareUpdateProgressStatus.UpdateComplete, true, "Update complete");
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure here, such as a failed serial read, is reported as
                        // UpdateFailed. Because this runs inside Task.Run, nothing is rethrown to
                        // the scanner.
                        await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Could not create FwUpdate device", ex.Message);
                    }
                });
            }
        }

        /// <summary>
        /// Only removal of the currently open device counts. That device is disposed first, so no
        /// later code uses its handle. Each detach-wait state then moves to its matching attach
        /// wait with a fresh deadline, and in any other state the connection is just closed.
        /// </summary>
        async void DeviceScanner_FenlarioUsbHidDeviceRemoved(object sender, UsbHidDeviceEventArgs e)
        {
            UsbHidDeviceInfo deviceInfo = e.Device;

            try
            {
                if ((hidDevice != null) &&
                    (deviceInfo.DeviceInstanceId.Equals(hidDevice.DeviceInstanceId)))
                {
                    ClearGnpHidDevice();
                    logger.LogDebug(string.Format("Fenlario USB HID device (PID = {0}, SN = {1}, DeviceInstanceId = {2}) removed in state {3}", deviceInfo.ProductId, deviceInfo.SerialNumber, deviceInfo.DeviceInstanceId, state));

                    if (state == FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject)
                    {
                        ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject, WAITING_FOR_HID_DEVICE_TO_ATTACH_BEFORE_EJECT_TIMEOUT);
                    }
                    else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterEject)
                    {
                        ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachAfterEject, WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_EJECT_TIMEOUT);
                    }
                    else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate)
                    {
                        ChangeState(FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate, WAITING_FOR_HID_DEVICE_TO_ATTACH_AFTER_MYRIAD_X_UPDATE_TIMEOUT);
                    }
                }
            }
            catch (Exception ex)
            {
                await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Could not dispose FwUpdate device", ex.Message);
            }
        }

        /// <summary>
        /// Runs when the drive copy finishes. It unsubscribes the copy handlers and reports 20
        /// percent. It arms the detach-after-eject deadline before sending FILE_TRANSFER_DONE, so
        /// the removal that follows is expected, then starts the progress timer.
        /// </summary>
        async void OnFileCopyComplete()
        {
            try
            {
                massStorageDeviceToUpdate.OnFileCopyProgressChanged -= OnFileCopyProgress;
                massStorageDeviceToUpdate.OnFileCopyComplete -= OnFileCopyComplete;

                int currentPercentage = 20;

                ProgressChanged?.Invoke(currentPercentage, FirmwareUpdateProgressStatus.UpdateInProgress, false, "Firmware file copy complete. Ejecting Fenlario USB mass storage device");

                ChangeState(FwUpdateStates.WaitingForHidDeviceToDetachAfterEject, WAITING_FOR_HID_DEVICE_TO_DETACH_AFTER_EJECT_TIMEOUT);

                await GnpUpdateFromFileWriteAsync(gnpDevice, FwuStep.FILE_TRANSFER_DONE);
                fakeProgressTimer.Change(FAKE_PROGRESS_POLL_TIMEOUT, FAKE_PROGRESS_POLL_TIMEOUT);
            }
            catch (Exception ex)
            {
                await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Error while ejecting Fenlario USB mass storage device", ex.Message);
            }
        }

        /// <summary>
        /// Maps copy progress from 0–100 onto 0–20 of the overall scale; for example, 57.5 becomes
        /// 11.5, truncated to 11. The cancel flag is never set.
        /// </summary>
        void OnFileCopyProgress(double percentage, ref bool cancel)
        {
            double scaledPercentage = percentage / 5.0;
            ProgressChanged?.Invoke((int)scaledPercentage, FirmwareUpdateProgressStatus.UpdateInProgress, false, "Copying firmware file to Fenlario USB mass storage device");
        }

        /// <summary>
        /// Stops the timer first so the one-shot deadline cannot repeat, then acts on the state it
        /// expired in. In WaitingForMassStorageDevice the expiry is a planned delay after the
        /// update-mode device appeared: it finds the drive by serial number and starts copying. In
        /// every other wait state, expiry means the device did not move on, and OnErrorAsync
        /// reports it.
        /// </summary>
        async void StateChangeDetectionTimerTick(object timerState)
        {
            try
            {
                logger.LogDebug(string.Format("StateChangeDetectionTimerTick called in FwUpdateState = {0}", state));
                stateChangeDetectionTimer.Change(Timeout.Infinite, Timeout.Infinite);
                if (state == FwUpdateStates.WaitingForHidDeviceToDetachBeforeEject)
                {
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Fenlario HID device did not detach from USB");
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToAttachBeforeEject)
                {
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Fenlario HID device did not attach to USB");
                }
                else if (state == FwUpdateStates.WaitingForMassStorageDevice)
                {
                    logger.LogDebug(string.Format("Searching for Fenlario USB mass storage device with serial number {0}", gnpSerialNumber));
                    massStorageDeviceToUpdate = UsbMassStorageDeviceScanner.Scan(gnpSerialNumber.Value);
                    if (massStorageDeviceToUpdate == null)
                    {
                        await OnErrorAsync(FirmwareUpdateProgressStatus.DeviceNotFound, "No Fenlario USB mass storage device detected");
                    }
                    else
                    {
                        // This local hides the firmwareFile field. It names a file inside the
                        // loaded build vector, and only the first entry is copied.
                        var firmwareFile = BuildVectorInfo.FirmwareFiles.FirstOrDefault();

                        if (firmwareFile == null)
                        {
                            await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Start copy failed because no firmware file exists");
                            return;
                        }

                        string filePath = firmwareFile.Filename;
                        string fileName = Path.GetFileName(filePath);

                        // Handlers are attached before CopyToDrive so no progress or completion
                        // callback is missed; OnFileCopyComplete removes them.
                        massStorageDeviceToUpdate.OnFileCopyProgressChanged += new FileCopyProgressChangeDelegate(OnFileCopyProgress);
                        massStorageDeviceToUpdate.OnFileCopyComplete += new FileCopyCompleteDelegate(OnFileCopyComplete);
                        logger.LogDebug("Start copying firmware file to Fenlario USB mass storage device");
                        massStorageDeviceToUpdate.CopyToDrive(filePath, fileName);
                    }
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterEject)
                {
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Fenlario HID device did not detach from USB");
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterEject)
                {
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Fenlario HID device did not attach to USB");
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToDetachAfterMyriadXUpdate)
                {
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Fenlario HID device did not detach from USB");
                }
                else if (state == FwUpdateStates.WaitingForHidDeviceToAttachAfterMyriadXUpdate)
                {
                    // Only this last wait reports UpdateAborted instead of UpdateFailed.
                    await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateAborted, "Fenlario HID device did not attach to USB after firmware update");
                }
            }
            catch (Exception ex)
            {
                await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Error during firmware update", ex.Message);
            }
        }

        /// <summary>
        /// Estimates progress while the device programs itself: each tick adds one, capped at 100.
        /// Starting from 20, it takes 80 ticks, or 400 s, to reach 100. It then keeps reporting 100
        /// until the final attach or Dispose stops the timer, and the counter is never reset.
        /// </summary>
        async void FakeProgressTimerTick(object o)
        {
            try
            {
                if (fakeProgressCounter < 100)
                {
                    fakeProgressCounter++;
                }
                logger.LogDebug(string.Format("Programming device in state {0}", state));
                ProgressChanged?.Invoke(fakeProgressCounter, FirmwareUpdateProgressStatus.UpdateInProgress, false, "Programming device...");
            }
            catch (Exception ex)
            {
                await OnErrorAsync(FirmwareUpdateProgressStatus.UpdateFailed, "Error during firmware update", ex.Message);
            }
        }

        /// <summary>
        /// Moving to the same state does nothing, so the running deadline is not restarted. A real
        /// change arms a one-shot deadline of the given milliseconds, replacing any pending one.
        /// </summary>
        void ChangeState(FwUpdateStates newState, int nextStateChangeTimeOut)
        {
            if (newState != state)
            {
                logger.LogDebug(string.Format("Changing state from {0} to {1}. Timeout in ms = {2}", state, newState, nextStateChangeTimeOut));
                state = newState;
                stateChangeDetectionTimer.Change(nextStateChangeTimeOut, Timeout.Infinite);
            }
        }

        /// <summary>
        /// First tries to take the device out of update mode, then logs and reports 0 percent with
        /// the third argument true, as completion does. The state field is left unchanged.
        /// </summary>
        async Task OnErrorAsync(FirmwareUpdateProgressStatus status, string errorMessage, string exceptionMessage = null)
        {
            await BootDfuToNormalMode();
            string afterString = string.IsNullOrEmpty(exceptionMessage) ? string.Empty : (" " + exceptionMessage + ".");
            logger.LogDebug(string.Format("{0} in FwUpdateState = {1}.{2}", errorMessage, state, afterString));
            ProgressChanged?.Invoke(0, status, true, errorMessage);
        }

        /// <summary>
        /// Acts only when a connection is open and the device shows the update-mode product id. It
        /// reads GET_CONFIG_MODE_PERMISSION and sends END_CONFIG_MODE only when the first response
        /// byte is 0x01. Every exception is logged and swallowed, so the caller's progress report
        /// still goes out.
        /// </summary>
        async Task BootDfuToNormalMode()
        {
            try
            {
                if ((hidDevice != null) && (hidDevice.ProductId.Value == fwUpdateModePid) && (gnpDevice != null))
                {
                    logger.LogDebug("Start reboot request");

                    // check DFU mode permission
                    logger.LogDebug("Sending GET_CONFIG_MODE_PERMISSION");

                    var getModePermissionPacket = GnpPacket.CreateReadPacket(DEVICESubcommand.GET_CONFIG_MODE_PERMISSION, Address.Get(primaryGnpAddress));
                    var getModePermissionResult = await gnpDevice.SendGnProtocolPacketAndWaitForResponseAsync(getModePermissionPacket);

                    if (getModePermissionResult.Data[0] == 0x01)
                    {
                        logger.LogDebug("Sending END_CONFIG_MODE");

                        var endConfigModePacket = GnpPacket.CreateWritePacket(DEVICESubcommand.END_CONFIG_MODE, Address.Get(primaryGnpAddress));
                        await gnpDevice.SendGnProtocolPacketAndWaitForResponseAsync(endConfigModePacket);
                        logger.LogDebug("Reboot request completed");
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogDebug("Failed to send boot command" + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens the HID connection, layers the GN protocol over it and subscribes to event packets
        /// before sending ATTACH_EVENT, so the first FWU_STATE events are caught. The new objects
        /// replace the fields that other methods use. Failures are logged and rethrown.
        /// </summary>
        void CreateGnpHidDevice(UsbHidDeviceInfo deviceInfo)
        {
            try
            {
                hidDevice = new UsbHidDevice(logger, deviceInfo);
                gnpDevice = new GnProtocolOverUsbHid(logger, hidDevice);
                gnpDevice.GnProtocolEventPacketReceived += GnpDevice_GnProtocolEventPacketReceived;
                GnpPacket attachEvent = GnpPacket.CreateEventPacket(
                         DEVICESubcommand.ATTACH_EVENT,
                         Address.Get(primaryGnpAddress),
                         new Raw(new byte[] { 0x05, 0x00 }));
                gnpDevice.SendGnProtocolPacketAsync(attachEvent);  // Start event reporting - device returns FWU_STATE events.
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create HID device.");
                throw;
            }
        }

        /// <summary>
        /// Unsubscribes and disposes the GN layer before the HID device beneath it, then nulls both
        /// so the removal handler and BootDfuToNormalMode treat the device as closed. Errors are
        /// logged, not rethrown, so Dispose and the removal handler go on.
        /// </summary>
        void ClearGnpHidDevice()
        {
            try
            {
                if (gnpDevice != null)
                {
                    gnpDevice.GnProtocolEventPacketReceived -= GnpDevice_GnProtocolEventPacketReceived;
                    gnpDevice.Dispose();
                    gnpDevice = null;
                }
                if (hidDevice != null)
                {
                    hidDevice.Dispose();
                    hidDevice = null;
                }

            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to clear HID device.");
            }
        }

        /// <summary>
        /// Sends FIRMWARE_UPDATE_FROM_FILE with the step as a one-byte payload and waits for the
        /// response. Used for PRE_CHECK_PACKAGE, ACCEPT_FILE and FILE_TRANSFER_DONE; failures are
        /// logged and rethrown.
        /// </summary>
        async Task GnpUpdateFromFileWriteAsync(GnProtocolOverUsbHid gnpHandler, FwuStep fwuStep)
        {
            try
            {
                GnpPacket gnpPacket = GnpPacket.CreateWritePacket(DFUSubcommand.FIRMWARE_UPDATE_FROM_FILE, Address.Get(primaryGnpAddress), new Raw(new byte[] { (byte)fwuStep }));
                await gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(gnpPacket);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to write GNP_DFU_FIRMWARE_UPDATE_FROM_FILE to device.");
                throw;
            }
        }

        /// <summary>
        /// Reads IDENT ID and parses its null-terminated ASCII text as a SerialNumber. The
        /// connection is a parameter so the added-device handler can query a temporary one without
        /// touching gnpDevice.
        /// </summary>
        async Task<SerialNumber> GnpIdentIdReadAsync(GnProtocolOverUsbHid gnpHandler)
        {
            try
            {
                GnpPacket gnpPacket = GnpPacket.CreateReadPacket(IDENTSubcommand.ID, Address.Get(primaryGnpAddress));
                var result = await gnpHandler.SendGnProtocolPacketAndWaitForResponseAsync(gnpPacket);
                AsciiString stringData = AsciiString.From(result.Data, StringProperties.NULL_TERMINATED);
                return SerialNumber.Parse(stringData.Value);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to read GNP_IDENT_ID from device.");
                throw;
            }
        }

        /// <summary>
        /// Records the device's reported update state from the first data byte of FWU_STATE event
        /// packets; other subcommands are ignored. StartUpdateAsync reads the value in recovery.
        /// </summary>
        void GnpDevice_GnProtocolEventPacketReceived(object sender, GnProtocolPacketInputEventArgs e)
        {
            if (e.Packet.Subcommand == STATUSSubcommand.FWU_STATE)
            {
                logger.LogDebug(string.Format("FWU_STATE event packet received: {0}, Data: {1}", e.Packet, e.Packet.Data));
                byte fwuDeviceMode = e.Packet.Data[0];
                switch (fwuDeviceMode)
                {
                    case 0x01: // "MAIN_PROC_FWU_STARTED "
                        deviceFwuState = DeviceFwuState.MainProcFwuStarted;
                        break;
                    case 0x07:  // "CO_FWU_PROC_STARTED"
                        deviceFwuState = DeviceFwuState.CoFwuProcStarted;
                        break;
                    case 0x10: // "DONE"
                        deviceFwuState = DeviceFwuState.Done;
                        break;
                    default:
                        deviceFwuState = DeviceFwuState.Unknown;
                        break;
                }
            }
        }
    }
}
