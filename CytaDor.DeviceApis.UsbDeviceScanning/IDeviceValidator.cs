/*
 * Gives a yes-or-no answer on whether a given UsbDevice is ready.
 */
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IDeviceValidator
    {
        bool DeviceIsReady(UsbDevice device);
    }
}
