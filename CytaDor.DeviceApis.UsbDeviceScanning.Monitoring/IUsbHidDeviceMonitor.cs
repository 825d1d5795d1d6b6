/*
 * Defines asynchronous waits for a HID device whose info matches a predicate, with optional
 * cancellation, or whose serial number equals a given value.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.DeviceAbstractions;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    public interface IUsbHidDeviceMonitor
    {
        Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate);

        Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate, CancellationToken cancellationToken);

        Task<UsbHidDeviceInfo> WaitForDevice(SerialNumber serialNumber);
    }
}
