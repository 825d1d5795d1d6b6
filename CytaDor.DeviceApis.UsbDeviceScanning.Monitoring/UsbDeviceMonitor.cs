/*
 * Waits for a USB device from the injected scanner that satisfies a predicate. A match already in
 * AttachedUsbDevices is returned at once. Otherwise a UsbDeviceWaitHandle listens for newly added
 * devices until one matches or the token is cancelled.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    public class UsbDeviceMonitor : IUsbDeviceMonitor
    {
        private readonly IUsbDeviceScanner _scanner;

        public UsbDeviceMonitor(IUsbDeviceScanner scanner)
        {
            _scanner = scanner;
        }

        public Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate)
        {
            return WaitForDevice(predicate, CancellationToken.None);
        }

        public async Task<UsbDeviceInfo> WaitForDevice(Func<UsbDeviceInfo, bool> predicate, CancellationToken cancellationToken)
        {
            var existing = _scanner.AttachedUsbDevices.FirstOrDefault(predicate);
            if (existing is not null)
            {
                return existing;
            }

            // The await stays inside the using scope so the handle remains subscribed until the
            // task ends; disposal unhooks the event and the cancellation registration.
            using var waitHandle = new UsbDeviceWaitHandle(_scanner, predicate, cancellationToken);
            return await waitHandle.WaitAsync();
        }

        public Task<UsbDeviceInfo> WaitForDevice(ProductId productId)
        {
            // Compares product ids for equality and waits without a cancellation token.
            return WaitForDevice(d => d.ProductId == productId);
        }
    }
}
