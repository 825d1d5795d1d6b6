/*
 * Declares asynchronous waits for a USB device, selected by a caller predicate or by product id,
 * with one overload that takes a cancellation token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceMonitor
    {
        Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate);

        Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate, CancellationToken cancellationToken);

        Task<UsbDeviceInfo> WaitForDevice(ProductId productId);
    }
}
