/*
 * Presents a device in recovery as an IUpdateableDevice with fixed answers: the firmware version
 * is Unknown, the serial number is Invalid, the address is GN_NO and GN protocol support is off.
 * Only the name, update-mode product id, protocol id and power-cycle requirement come from the
 * wrapped device. No version constraint or minimum check is applied to it.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class RecoverDevice : IUpdateableDevice
    {
        public RecoverDevice(IRecoverableDevice device)
        {
            Device = device;
        }

        public IRecoverableDevice Device { get; }

        public string Name
        {
            get
            {
                return Device.ToString();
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
                return false;
            }
        }

        public ProductId FirmwareUpdateModeProductId
        {
            get
            {
                return Device.FirmwareUpdateModeProductId;
            }
        }

        public bool MustBeDockedInCradleAfterFwUpdate
        {
            get
            {
                return false;
            }
        }

        public bool MustBePowerCycledAfterFirmwareUpdate
        {
            get
            {
                return Device.MustBePowerCycledAfterFirmwareUpdate;
            }
        }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId
        {
            get { return Device.FirmwareUpdateProtocolId; }
        }

        public bool HasGnProtocolSupport => false;

        public FirmwareVersion FirmwareVersion
        {
            get
            {
                return FirmwareVersion.Unknown;
            }
        }

        public byte GnpAddress
        {
            get { return (byte)Address.GN_NO; }
        }

        public bool IsRecovery
        {
            // True makes BuildVectorValidator skip the downgrade check.
            get { return true; }
        }

        /// <summary>
        /// Does nothing, so the wrapped device is not disposed through this object.
        /// </summary>
        public void Dispose()
        {
        }

        public SerialNumber GetSerialNumber()
        {
            return SerialNumber.Invalid;
        }

        /// <summary>
        /// Allows any version without consulting the constraints.
        /// </summary>
        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            return true;
        }

        /// <summary>
        /// Always false, so no minimum-version check applies.
        /// </summary>
        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            return false;
        }
    }
}
