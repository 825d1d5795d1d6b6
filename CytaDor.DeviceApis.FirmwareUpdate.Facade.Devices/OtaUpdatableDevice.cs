/*
 * Presents a device reached over the air through a parent device as an IUpdateableDevice. The
 * name, update-mode product id, protocol id and cradle requirement come from the child. The
 * firmware version, serial number, GN protocol support and power-cycle requirement come from the
 * parent, with the version and serial number read at the HS1 address. Constraint and
 * minimum-version checks use the parent's normal-mode product id.
 */
using CytaDor.DeviceApis.LanvaRen;
using System;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class OtaUpdatableDevice : IUpdateableDevice
    {
        public OtaUpdatableDevice(IOtaDevice childDevice, IDevice parentDevice)
        {
            ChildDevice = childDevice;
            ParentDevice = parentDevice;
        }

        public IOtaDevice ChildDevice { get; }
        public IDevice ParentDevice { get; }

        public string Name
        {
            get
            {
                return ChildDevice.Name;
            }
        }

        /// <summary>
        /// Always true; IsFirmwareVersionAllowed passes it on, so FwVersionConstraints reads the
        /// version requirement from HS1 rather than from the parent's primary address.
        /// </summary>
        public bool OtaUpdate
        {
            get
            {
                return true;
            }
        }

        public bool UsbOtaUpdate
        {
            get
            {
                return false;
            }
        }

        public bool HasGnProtocolSupport => ParentDevice.HasGnProtocolSupport;

        public ProductId FirmwareUpdateModeProductId
        {
            get
            {
                return ChildDevice.FirmwareUpdateModeProductId;
            }
        }

        public bool MustBeDockedInCradleAfterFwUpdate
        {
            get
            {
                return ChildDevice.MustBeDockedInCradleAfterFwUpdate;
            }
        }

        public bool MustBePowerCycledAfterFirmwareUpdate
        {
            get
            {
                return ParentDevice.MustBePowerCycledAfterFirmwareUpdate;
            }
        }

        public FirmwareVersion FirmwareVersion
        {
            get
            {
                // Read from the parent at the HS1 address rather than from the child, and this is
                // the version BuildVectorValidator compares against for a downgrade.
                return ParentDevice.GetFirmwareVersion((int)Address.HS1);
            }
        }

        public FirmwareUpdateProtocolId FirmwareUpdateProtocolId
        {
            get { return ChildDevice.FirmwareUpdateProtocolId; }
        }

        public byte GnpAddress
        {
            get { return (byte)Address.HS1; }
        }

        public bool IsRecovery
        {
            get { return false; }
        }

        /// <summary>
        /// Disposes only the parent, and a null parent is tolerated; the child is not disposed
        /// here.
        /// </summary>
        public void Dispose()
        {
            ParentDevice?.Dispose();
        }

        public SerialNumber GetSerialNumber()
        {
            return ParentDevice.GetSerialNumber((int)Address.HS1);
        }

        public bool IsFirmwareVersionAllowed(FwVersionConstraints fwVersionConstraints, FirmwareVersion newVersion)
        {
            // Passes the parent because FwVersionConstraints queries it for the version
            // requirement and the device type.
            return fwVersionConstraints.IsFirmwareDowngradeAllowed(ParentDevice, newVersion, ParentDevice.NormalModeProductId.Value, OtaUpdate);
        }

        public bool IsCurrentFwVersionBelowRequiredMinimumForUpdate()
        {
            return FwVersionConstraints.IsCurrentFwVersionBelowRequiredMinimumForUpdate(ParentDevice.NormalModeProductId.Value, FirmwareVersion.Version);
        }
    }
}
