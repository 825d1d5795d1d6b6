/*
 * Presents a directly connected device as an IUpdateableDevice and forwards the name, version,
 * protocol, product ids and serial number to it, reading the serial number at its primary GNP
 * address. OtaUpdate is always false, so constraint checks query the primary address. UsbOtaUpdate
 * is true only for the UsbOtaV1 protocol.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class UsbUpdatableDevice : IUpdateableDevice
    {
        public UsbUpdatableDevice(IDevice device)
        {
            FwuDevice = device;
        }

        public IDevice FwuDevice { get; }

        public string Name
        {
            get
            {
                return FwuDevice.ToString();
            }
        }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId
        {
            get { return FwuDevice.FirmwareUpdateProtocolId; }
        }

        public ProductId FirmwareUpdateModeProductId
        {
            get
            {
                return FwuDevice.FirmwareUpdateModeProductId;
            }
        }

        public FirmwareVersion FirmwareVersion
        {
            get
            {
                return FwuDevice.FirmwareVersion;
            }
        }

        public bool HasGnProtocolSupport => FwuDevice.HasGnProtocolSupport;

        public bool MustBePowerCycledAfterFirmwareUpdate
        {
            get
            {
                return FwuDevice.MustBePowerCycledAfterFirmwareUpdate;
            }
        }

        public bool OtaUpdate
        {
            get
            {
                return false;
            }
        }

        public bool UsbOtaUpdate
        {
            get
            {
                // True only when the device's protocol is UsbOtaV1; OtaUpdate stays false either
                // way.
                return FwuDevice.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.UsbOtaV1;
            }
        }

        public bool MustBeDockedInCradleAfterFwUpdate
        {
            get
            {
                return FwuDevice.MustBeDockedInCradleAfterFirmwareUpdate;
            }
        }
        public byte GnpAddress
        {
            get { return (byte)FwuDevice.PrimaryGnpAddress; }
        }

        public bool IsRecovery
        {
            get { return false; }
        }

        public void Dispose()
        {
            // Disposes the wrapped device, so the device must not be used after this wrapper is
            // disposed.
            FwuDevice.Dispose();
        }

        public SerialNumber GetSerialNumber()
        {
            return FwuDevice.GetSerialNumber((int)FwuDevice.PrimaryGnpAddress);
        }

        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            // OtaUpdate is false here, so the version requirement is read from the device's
            // primary GNP address.
            return fwVersionConstraints.IsFirmwareDowngradeAllowed(FwuDevice, newVersion, FwuDevice.NormalModeProductId.Value, OtaUpdate);
        }

        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            // Compares the device's current version against the fixed minimum for its normal-mode
            // product id, not its update-mode id.
            return FwVersionConstraints.IsCurrentFwVersionBelowRequiredMinimumForUpdate(FwuDevice.NormalModeProductId.Value, FwuDevice.FirmwareVersion.Version);
        }
    }
}
