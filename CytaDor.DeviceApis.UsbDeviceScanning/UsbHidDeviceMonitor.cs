using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public class UsbHidDeviceMonitor : IUsbHidDeviceMonitor
    {
        private readonly IUsbDeviceScanner _scanner;

        public UsbHidDeviceMonitor(IUsbDeviceScanner scanner)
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
        public Task<UsbHidDeviceInfo> WaitForDevice(
            System.Func<UsbHidDeviceInfo, bool> predicate)
        {
            var manualCancel = new CancellationTokenSource();
            return WaitForDevice(predicate, manualCancel.Token);
        }

        /// <summary>
        /// Same flow as the plain USB monitor, but it reads the HID device list and the HID added
        /// event.
        /// </summary>
        public async Task<UsbHidDeviceInfo> WaitForDevice(
                System.Func<UsbHidDeviceInfo, bool> predicate, 
                CancellationToken cancellationToken)
        {
            {
                // An attached HID device that matches is returned without creating a wait handle.
                var device = _scanner.AttachedHidDevices.FirstOrDefault(predicate);
                if (device != null)
                {
                    return device;
                }
            }
            // Disposing only after the await keeps the HID event subscription active for the whole
            // wait.
            using (var waitHandle = new UsbHidDeviceWaitHandle(_scanner, predicate, cancellationToken))
            {
                return await waitHandle.WaitAsync();
            }
        }

        /// <summary>
        /// Matches on the device's SerialNumber by equality.
        /// </summary>
        public Task<UsbHidDeviceInfo> WaitForDevice(SerialNumber serialNumber) => WaitForDevice(d => d.SerialNumber == serialNumber);
    }
}
