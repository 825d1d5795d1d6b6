/*
 * Builds a USB HID device object from discovered device information.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface IUsbHidDeviceFactory
    {
        IUsbHidDevice CreateFrom(UsbHidDeviceInfo deviceInfo);
    }
}
