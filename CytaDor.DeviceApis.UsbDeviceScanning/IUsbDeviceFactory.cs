/*
 * Builds a UsbDevice from a device container together with one USB instance id and its device
 * instance.
 */
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceFactory
    {
        UsbDevice CreateUsbDevice(DeviceContainer container, UsbDeviceInstanceId usbId, DeviceInstance usbInstance);
    }
}
