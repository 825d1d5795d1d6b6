/*
 * Declares asynchronous waits for a HID device, chosen by a caller predicate or by serial number,
 * with one overload that accepts a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbHidDeviceMonitor
    {
        Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate);

        Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate, CancellationToken cancellationToken);

        Task<UsbHidDeviceInfo> WaitForDevice(SerialNumber serialNumber);
    }
}
