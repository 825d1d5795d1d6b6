/*
 * Waits for a HID device from the injected scanner that satisfies a predicate. A match already in
 * AttachedHidDevices is returned at once. Otherwise a UsbHidDeviceWaitHandle listens for added HID
 * devices until one matches or the token is cancelled.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    public class UsbHidDeviceMonitor : IUsbHidDeviceMonitor
    {
        private readonly IUsbDeviceScanner _scanner;

        public UsbHidDeviceMonitor(IUsbDeviceScanner scanner)
        {
            _scanner = scanner;
        }

        public Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate)
        {
            return WaitForDevice(predicate, CancellationToken.None);
        }

        public async Task<UsbHidDeviceInfo> WaitForDevice(Func<UsbHidDeviceInfo, bool> predicate, CancellationToken cancellationToken)
        {
            var existing = _scanner.AttachedHidDevices.FirstOrDefault(predicate);
            if (existing is not null)
            {
                return existing;
            }

            // The await stays inside the using scope so the handle remains subscribed until the
            // task ends; disposal unhooks the event and the cancellation registration.
            using var waitHandle = new UsbHidDeviceWaitHandle(_scanner, predicate, cancellationToken);
            return await waitHandle.WaitAsync();
        }

        public Task<UsbHidDeviceInfo> WaitForDevice(SerialNumber serialNumber)
        {
            // Compares serial numbers for equality and waits without a cancellation token.
            return WaitForDevice(d => d.SerialNumber == serialNumber);
        }
    }
}
