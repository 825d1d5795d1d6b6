/*
 * Immutable holder for a device's serial number, set once in the constructor.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class PanaCastDevice
    {
        public SerialNumber SerialNumber { get; }

        public PanaCastDevice(SerialNumber serialNumber)
        {
            SerialNumber = serialNumber;
        }
    }
}
