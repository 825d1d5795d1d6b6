/*
 * Turns the scanner's UsbHidDeviceAdded event into a task that completes with the first added HID
 * device matching the predicate, or is cancelled through the token. The constructor subscribes
 * before WaitAsync checks AttachedHidDevices, so a device arriving between the check and the wait
 * is still caught. Dispose unsubscribes from the scanner and releases the token registration.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    internal sealed class UsbHidDeviceWaitHandle : IDisposable
    {
        private readonly IUsbDeviceScanner scanner;
        private readonly Func<UsbHidDeviceInfo, bool> devicePredicate;
        private readonly TaskCompletionSource<UsbHidDeviceInfo> completionSource = new();
        private readonly CancellationTokenRegistration cancellationTokenRegistration;

        public UsbHidDeviceWaitHandle(IUsbDeviceScanner scanner, Func<UsbHidDeviceInfo, bool> devicePredicate, CancellationToken cancellationToken)
        {
            scanner.UsbHidDeviceAdded += Scanner_UsbHidDeviceAdded;
            this.scanner = scanner;
            this.devicePredicate = devicePredicate;
            // If the task already holds a device, TrySetCanceled leaves it unchanged.
            this.cancellationTokenRegistration = cancellationToken.Register(() =>
            {
                completionSource.TrySetCanceled(cancellationToken);
            });
        }

        private void Scanner_UsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            // Any exception from the predicate is swallowed so the scanner's event raising is not
            // broken; that device is simply skipped.
            try
            {
                if (completionSource.Task.IsCompleted)
                {
                    return;
                }

                if (devicePredicate(e.Device))
                {
                    completionSource.TrySetResult(e.Device);
                }
            }
            catch (Exception)
            {
            }
        }

        public Task<UsbHidDeviceInfo> WaitAsync()
        {
            var analyzerDevice = scanner.AttachedHidDevices.FirstOrDefault(devicePredicate);
            if (analyzerDevice is not null)
            {
                return Task.FromResult(analyzerDevice);
            }

            return completionSource.Task;
        }

        public void Dispose()
        {
            scanner.UsbHidDeviceAdded -= Scanner_UsbHidDeviceAdded;
            cancellationTokenRegistration.Dispose();
        }
    }
}
