/*
 * Contract for reading the HID descriptor of the device at a device path.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    public interface IHidDescriptorService
    {
        HidDescriptor GetDescriptors(DevicePath devicePath);
    }
}
