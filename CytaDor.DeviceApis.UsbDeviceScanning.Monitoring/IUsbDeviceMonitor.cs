/*
 * Defines asynchronous waits for a USB device whose info matches a predicate, with optional
 * cancellation, or whose product id equals a given value.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.DeviceAbstractions;
using System;
using System.Threading.Tasks;
using System.Threading;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    public interface IUsbDeviceMonitor
    {
        Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate);

        Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate, CancellationToken cancellationToken);

        Task<UsbDeviceInfo> WaitForDevice(ProductId productId);
    }
}
