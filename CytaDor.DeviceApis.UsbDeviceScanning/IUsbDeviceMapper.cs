/*
 * Declares conversion of one scanned device into either a general USB description or a HID
 * description.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceMapper
    {
        UsbDeviceInfo ToUsbDeviceInfo(UsbDevice device);
        UsbHidDeviceInfo ToUsbHidDeviceInfo(UsbDevice device);
    }
}
