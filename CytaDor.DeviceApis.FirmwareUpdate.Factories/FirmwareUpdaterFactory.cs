/*
 * Chooses and builds the IFirmwareUpdater for a device. For direct updates it picks the class from
 * the device's FirmwareUpdateProtocolId. For over-the-air updates it picks from protocol ids the
 * device reports over GNP. The direct overloads check their arguments, switch on the id, then log
 * and rethrow any failure. The OTA methods catch failures of their GNP reads and report them
 * through a ReturnCode out parameter with a null result. OTA selection makes two reads in order:
 * FWU_PROTOCOL to find a supported protocol, then DFU_PID to confirm the product id.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Factories
{
    using System;
    using System.Linq;
    using CphAdvance;
    using Conexant;
    using Csr;
    using CsrOta;
    using CsrUsbOta;
    using DeviceApis.FwBuildVectorReader;
    using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
    using GnProtocol;
    using Microsoft.Extensions.Logging;
    using MxUvc;
    using QualcommHid;
    using Sitel;
    using UsbDeviceScanning;

    public class FirmwareUpdaterFactory : IFirmwareUpdaterFactory
    {
        /// <summary>
        /// Outcome of the two OTA factory methods, passed back through their out parameter. It
        /// stays Success only when they return a non-null updater.
        /// </summary>
        public enum ReturnCode
        {
            Success = 0,
            UnsupportedWirelessAdapter = 1,
            /// <summary>
            /// Set whenever the first GNP read (FWU_PROTOCOL) throws.
            /// </summary>
            TargetDeviceNotConnected = 2,
            /// <summary>
            /// Set when the FWU_PROTOCOL reply is empty or lists no protocol id the calling method
            /// accepts.
            /// </summary>
            TargetDeviceDoesNotSupportOtaFwu = 3,
            TargetDeviceDoesNotMatchProductId = 4,
            /// <summary>
            /// Set when the DFU_PID read or the decoding of its reply throws, including a reply
            /// shorter than two bytes.
            /// </summary>
            UnexpectedException = 5,
        }

        private readonly ILogger logger;
        private readonly IUsbDeviceScannerFactory deviceScannerFactory;
        /// <summary>
        /// Used for protocol id 5 in both single-device overloads.
        /// </summary>
        private readonly ConexantFirmwareUpdaterFactory conexantFirmwareUpdaterFactory;
        /// <summary>
        /// Passed only to SitelFirmwareUpdater.
        /// </summary>
        private readonly IDeviceFwuInfoRepository fwuInfoRepository;

        public FirmwareUpdaterFactory(
            ILogger<IFirmwareUpdater> logger,
            IUsbDeviceScannerFactory deviceScannerFactory,
            ConexantFirmwareUpdaterFactory conexantFirmwareUpdaterFactory,
            IDeviceFwuInfoRepository fwuInfoRepository)
        {
            this.logger = logger;
            this.deviceScannerFactory = deviceScannerFactory;
            this.conexantFirmwareUpdaterFactory = conexantFirmwareUpdaterFactory;
            this.fwuInfoRepository = fwuInfoRepository;
        }

        /// <summary>
        /// Builds the updater for a directly connected device, choosing the class from
        /// FirmwareUpdateProtocolId alone. Null arguments throw before the try, so they are not
        /// logged. An id with no case throws NotImplementedException, which is logged and rethrown
        /// like any constructor failure.
        /// </summary>
        public IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename)
        {
            IFirmwareUpdater firmwareUpdater = null;

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            try
            {
                switch (targetDevice.FirmwareUpdateProtocolId)
                {
                    case 1:
                        firmwareUpdater = new CsrFirmwareUpdater(logger, targetDevice, firmwareFilename);

                        break;

                    // Delegates to the USB OTA path, using the device's own
                    // FirmwareUpdateModeProductId as the expected id. The ReturnCode is not passed
                    // on, so a failed check there makes this method return null instead of
                    // throwing.
                    case 7:
                        ReturnCode rc;
                        firmwareUpdater = this.GetUsbOverTheAirFirmwareUpdater(
                            targetDevice,
                            firmwareFilename,
                            (int)targetDevice.FirmwareUpdateModeProductId,
                            out rc);

                        break;

                    case 4:
                        firmwareUpdater = new SitelFirmwareUpdater(
                            logger,
                            deviceScannerFactory,
                            fwuInfoRepository,
                            targetDevice,
                            firmwareFilename);

                        // PreconditionStatus is read with SkipSubtargetUpdateIfUpToDate forced to
                        // true. The previous value is restored right after, so the returned
                        // updater keeps the setting it had before the check.
                        var previousSkipSetting = firmwareUpdater.SkipSubtargetUpdateIfUpToDate;
                        firmwareUpdater.SkipSubtargetUpdateIfUpToDate = true;
                        var preconditionStatus = firmwareUpdater.PreconditionStatus;
                        firmwareUpdater.SkipSubtargetUpdateIfUpToDate = previousSkipSetting;

                        // FirmwareUpdaterNotRequired is accepted as well, so the bootloader check
                        // below still runs when the status reports that no update is required.
                        if (preconditionStatus == PreconditionStatusCode.Success
                            || preconditionStatus == PreconditionStatusCode.FirmwareUpdaterNotRequired)
                        {
                            // Swaps to the combined bootloader-and-firmware updater only when all
                            // of these hold: the build vector sets a threshold, the device
                            // firmware is below it, and the vector holds both a
                            // B1272AdvancedBootRomUgg file and a FirmwareSreec file. For example,
                            // a device below the threshold whose vector has no FirmwareSreec file
                            // keeps the plain Sitel updater.
                            if (firmwareUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion != null
                                && firmwareUpdater.DeviceFirmwareVersion <
                                firmwareUpdater.BuildVectorInfo.BootloaderUpdateThresholdVersion)
                            {
                                if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file =>
                                    file.ContentId == ContentID.B1272AdvancedBootRomUgg))
                                {
                                    if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file =>
                                        file.ContentId == ContentID.FirmwareSreec))
                                    {
                                        // The Sitel updater being replaced is disposed first,
                                        // because the replacement is built separately from the
                                        // same device and file.
                                        firmwareUpdater.Dispose();

                                        firmwareUpdater = new SitelBootloaderAndFirmwareUpdater(
                                            logger,
                                            targetDevice,
                                            firmwareFilename);
                                    }
                                }
                            }
                        }

                        break;

                    case 5:
                        firmwareUpdater = this.conexantFirmwareUpdaterFactory.Create(targetDevice, firmwareFilename);

                        break;

                    case 6:
                        firmwareUpdater = new CphAdvanceFirmwareUpdater(
                            logger,
                            this.deviceScannerFactory,
                            targetDevice,
                            firmwareFilename);

                        break;

                    case 10:
                        firmwareUpdater = new QualcommHidFirmwareUpdater(
                            logger,
                            this.deviceScannerFactory,
                            targetDevice,
                            firmwareFilename);

                        break;

                    case 11:
                        firmwareUpdater = new MxUvcFirmwareUpdater(logger, targetDevice, firmwareFilename);

                        break;

                    default:
                        // Any protocol id without a case lands here and is logged by the catch
                        // below.
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Failed to create a firmware updater");
                // A bare throw keeps the original stack trace, so the caller receives the
                // exception after it has been logged.
                throw;
            }

            return firmwareUpdater;
        }

        /// <summary>
        /// Builds an updater for a wireless device reached through a USB adapter, querying the
        /// target at its TargetGnpAddress via the adapter. Null or empty arguments throw. A failed
        /// GNP step returns null with rc set instead.
        /// </summary>
        public IFirmwareUpdater GetOverTheAirFirmwareUpdater(
            IDevice usbToWirelessAdapterDevice,
            string firmwareFilename,
            IOtaDevice targetDevice,
            out ReturnCode rc)
        {
            IFirmwareUpdater firmwareUpdater = null;
            rc = ReturnCode.Success;

            if (usbToWirelessAdapterDevice == null)
            {
                throw new ArgumentNullException(nameof(usbToWirelessAdapterDevice));
            }

            if (string.IsNullOrEmpty(firmwareFilename))
            {
                throw new ArgumentException("firmwareFilename is invalid");
            }

            // Stays -1 until the scan below finds a supported id, then holds the chosen protocol
            // for the class selection at the end.
            var otaFwuProtocol = -1;

            try
            {
                var ota_fwu_identity_response = usbToWirelessAdapterDevice.SendGnpReadPacket(
                    targetDevice.TargetGnpAddress,
                    (Subcommand)IDENTSubcommand.FWU_PROTOCOL);

                // An empty reply means the device lists no OTA protocol at all.
                if (ota_fwu_identity_response.Length < 1)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }

                var protocolSupported = false;
                // Takes the first entry that is 7 or 12, in the order the device lists them. For
                // example, a reply of [3, 12, 7] selects 12 and so a SitelOtaFirmwareUpdater.
                for (var i = 0; i < ota_fwu_identity_response.Length; i++)
                {
                    otaFwuProtocol = ota_fwu_identity_response[i];
                    if (otaFwuProtocol == 7 || otaFwuProtocol == 12)
                    {
                        protocolSupported = true;
                        break;
                    }
                }

                if (!protocolSupported)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
            }
            catch (Exception ex)
            {
                rc = ReturnCode.TargetDeviceNotConnected;
                this.logger.LogError(ex, "Failed to create a firmware updater");
                return null;
            }

            // The product id is checked only after a protocol was found, and in its own try so
            // that its failure maps to a different ReturnCode.
            try
            {
                var ota_dfu_pid_response = usbToWirelessAdapterDevice.SendGnpReadPacket(
                    targetDevice.TargetGnpAddress,
                    (Subcommand)IDENTSubcommand.DFU_PID);

                // Little-endian 16-bit id, low byte first. For example, reply bytes [0x34, 0x12]
                // give 0x34 + 0x12 * 256 = 0x1234 (4660).
                var productId =
                    ota_dfu_pid_response[0]
                    + (ota_dfu_pid_response[1] * 256);
                // The expected id is the target's FirmwareUpdateModeProductId, cast to int for the
                // comparison.
                if (productId != (int)targetDevice.FirmwareUpdateModeProductId)
                {
                    rc = ReturnCode.TargetDeviceDoesNotMatchProductId;
                    return null;
                }
            }
            catch (Exception ex)
            {
                rc = ReturnCode.UnexpectedException;
                this.logger.LogError(ex, "Failed to create a firmware updater");
                return null;
            }

            // Only 7 and 12 can reach this point, since any other value returned earlier.
            if (otaFwuProtocol == 7)
            {
                firmwareUpdater = new CsrOtaFirmwareUpdater(
                    this.logger,
                    usbToWirelessAdapterDevice,
                    firmwareFilename,
                    targetDevice);
            }
            else if (otaFwuProtocol == 12)
            {
                firmwareUpdater = new SitelOtaFirmwareUpdater(
                    this.logger,
                    usbToWirelessAdapterDevice,
                    firmwareFilename,
                    targetDevice);
            }

            return firmwareUpdater;
        }

        /// <summary>
        /// Runs the same two checks as the adapter-based OTA method, but reads from the device
        /// itself at its PrimaryGnpAddress. It accepts protocol 7 only and compares against the
        /// caller's targetProductId.
        /// </summary>
        public IFirmwareUpdater GetUsbOverTheAirFirmwareUpdater(IDevice device, string firmwareFilename, int targetProductId, out ReturnCode rc)
        {
            rc = ReturnCode.Success;

            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (string.IsNullOrEmpty(firmwareFilename))
            {
                throw new ArgumentException("firmwareFilename is invalid");
            }

            try
            {
                var otaFwuIdentityResponse = device.SendGnpReadPacket(device.PrimaryGnpAddress, (Subcommand)IDENTSubcommand.FWU_PROTOCOL);

                if (otaFwuIdentityResponse.Length < 1)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }

                var protocolSupported = false;
                for (var i = 0; i < otaFwuIdentityResponse.Length; i++)
                {
                    if (otaFwuIdentityResponse[i] == 7)
                    {
                        protocolSupported = true;
                        break;
                    }
                }

                if (!protocolSupported)
                {
                    rc = ReturnCode.TargetDeviceDoesNotSupportOtaFwu;
                    return null;
                }
            }
            catch (Exception ex)
            {
                rc = ReturnCode.TargetDeviceNotConnected;
                this.logger.LogError(ex, "Failed to create a firmware updater");
                return null;
            }

            try
            {
                var dfuPidResponse = device.SendGnpReadPacket(device.PrimaryGnpAddress, (Subcommand)IDENTSubcommand.DFU_PID);

                // Same little-endian decoding as the adapter path; a reply shorter than two bytes
                // throws and is reported as UnexpectedException.
                var productId = dfuPidResponse[0] + (dfuPidResponse[1] * 256);

                if (productId != targetProductId)
                {
                    rc = ReturnCode.TargetDeviceDoesNotMatchProductId;
                    return null;
                }
            }
            catch (Exception ex)
            {
                rc = ReturnCode.UnexpectedException;
                this.logger.LogError(ex, "Failed to create a firmware updater");
                return null;
            }

            // PrimaryGnpAddress is narrowed to a byte for the updater's constructor.
            return new CsrUsbOtaFirmwareUpdater(
                this.logger,
                device,
                firmwareFilename,
                targetProductId,
                (byte)device.PrimaryGnpAddress);
        }

        /// <summary>
        /// Recoverable-device counterpart of the IDevice overload. It has no cases for ids 7 or 11,
        /// so those ids throw NotImplementedException.
        /// </summary>
        public IFirmwareUpdater GetFirmwareUpdater(IRecoverableDevice targetDevice, string firmwareFilename)
        {
            IFirmwareUpdater firmwareUpdater = null;

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            try
            {
                switch (targetDevice.FirmwareUpdateProtocolId)
                {
                    case 1:
                        firmwareUpdater = new CsrFirmwareUpdater(logger, targetDevice, firmwareFilename);
                        break;

                    case 4:
                        firmwareUpdater = new SitelFirmwareUpdater(
                            logger,
                            deviceScannerFactory,
                            fwuInfoRepository,
                            targetDevice,
                            firmwareFilename);

                        // Unlike the IDevice overload, only Success qualifies, and the skip
                        // setting is left untouched. A nonzero BootloaderLoaderPid, rather than a
                        // version threshold, is what allows the swap to the combined updater.
                        if (firmwareUpdater.PreconditionStatus == PreconditionStatusCode.Success)
                        {
                            if (firmwareUpdater.BuildVectorInfo.BootloaderLoaderPid != 0)
                            {
                                if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == ContentID.B1272AdvancedBootRomUgg))
                                {
                                    if (firmwareUpdater.BuildVectorInfo.FirmwareFiles.Any(file => file.ContentId == ContentID.FirmwareSreec))
                                    {
                                        // The first updater is disposed before being replaced, as
                                        // in the IDevice overload.
                                        firmwareUpdater.Dispose();
                                        firmwareUpdater = new SitelBootloaderAndFirmwareUpdater(
                                            logger,
                                            targetDevice,
                                            firmwareFilename);
                                    }
                                }
                            }
                        }

                        break;

                    case 5:
                        firmwareUpdater = this.conexantFirmwareUpdaterFactory.Create(targetDevice, firmwareFilename);
                        break;

                    case 6:
                        firmwareUpdater = new CphAdvanceFirmwareUpdater(
                            logger,
                            deviceScannerFactory,
                            targetDevice,
                            firmwareFilename);

                        break;

                    case 10:
                        firmwareUpdater = new QualcommHidFirmwareUpdater(
                            logger,
                            deviceScannerFactory,
                            targetDevice,
                            firmwareFilename);

                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create a firmware updater");
                throw;
            }

            return firmwareUpdater;
        }

        /// <summary>
        /// Variant that hands dfuModeAction to the updater. Only protocol ids 1 and 6 are handled;
        /// any other id throws NotImplementedException after logging.
        /// </summary>
        public IFirmwareUpdater GetFirmwareUpdater(IDevice targetDevice, string firmwareFilename, Action dfuModeAction)
        {
            IFirmwareUpdater firmwareUpdater = null;

            if (targetDevice == null)
            {
                throw new ArgumentNullException(nameof(targetDevice));
            }

            if (firmwareFilename == null)
            {
                throw new ArgumentNullException(nameof(firmwareFilename));
            }

            try
            {
                switch (targetDevice.FirmwareUpdateProtocolId)
                {
                    case 1:
                        firmwareUpdater = new CsrFirmwareUpdater(logger, targetDevice, firmwareFilename, dfuModeAction);
                        break;

                    case 6:
                        firmwareUpdater = new CphAdvanceFirmwareUpdater(
                            logger,
                            deviceScannerFactory,
                            targetDevice,
                            firmwareFilename,
                            dfuModeAction);
                        break;

                    default:
                        throw new NotImplementedException();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to create a firmware updater");
                throw;
            }

            return firmwareUpdater;
        }
    }
}
