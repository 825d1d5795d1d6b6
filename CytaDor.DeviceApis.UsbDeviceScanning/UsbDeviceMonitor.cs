using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class UsbDeviceMonitor : IUsbDeviceMonitor
    {
        private readonly IUsbDeviceScanner _scanner;

        public UsbDeviceMonitor(IUsbDeviceScanner scanner)
        {
            _scanner = scanner;
        }

        /// <summary>
        /// Waits for a USB device to appear.
        /// 
        /// If the device is already connected, it's returned instantly.
        /// </summary>
        /// <param name="predicate">Return true if the device is the one you're waiting for</param>
        /// <returns>The device, when it's available.</returns>
        public Task<UsbDeviceInfo> WaitForDevice(
            System.Func<UsbDeviceInfo, bool> predicate)
        {
            // This token source is never cancelled, so the wait only ends when a matching device
            // arrives.
            var manualCancel = new CancellationTokenSource();
            return WaitForDevice(predicate, manualCancel.Token);
        }

        public async Task<UsbDeviceInfo> WaitForDevice(
                Func<UsbDeviceInfo, bool> predicate,
                CancellationToken cancellationToken)
        {
            {
                // A device that is already attached is returned without subscribing to events at
                // all.
                var device = _scanner.AttachedUsbDevices.FirstOrDefault(predicate);
                if (device != null)
                {
                    return device;
                }
            }
            using (var waitHandle = new UsbDeviceWaitHandle(_scanner, predicate, cancellationToken))
            {
                // The handle must stay alive until the await finishes, because disposing it
                // unsubscribes from device-added events.
                return await waitHandle.WaitAsync();
            }
        }

        /// <summary>
        /// Matches the first attached or added device whose ProductId equals the given one.
        /// </summary>
        public Task<UsbDeviceInfo> WaitForDevice(ProductId productId) => WaitForDevice(d => d.ProductId == productId);
    }
}
