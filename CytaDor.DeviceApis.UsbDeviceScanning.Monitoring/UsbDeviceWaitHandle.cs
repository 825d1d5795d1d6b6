/*
 * Turns the scanner's UsbDeviceAdded event into a task that completes with the first added device
 * matching the predicate, or is cancelled through the token. The constructor subscribes before
 * WaitAsync checks the attached list, so a device that arrives between the check and the wait is
 * still caught. Dispose unsubscribes from the scanner and releases the token registration.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Monitoring
{
    internal sealed class UsbDeviceWaitHandle : IDisposable
    {
        private readonly IUsbDeviceScanner scanner;
        private readonly Func<UsbDeviceInfo, bool> devicePredicate;
        private readonly TaskCompletionSource<UsbDeviceInfo> completionSource = new();
        private readonly CancellationTokenRegistration cancellationTokenRegistration;

        public UsbDeviceWaitHandle(IUsbDeviceScanner scanner, Func<UsbDeviceInfo, bool> devicePredicate, CancellationToken cancellationToken)
        {
            scanner.UsbDeviceAdded += Scanner_UsbDeviceAdded;
            this.scanner = scanner;
            this.devicePredicate = devicePredicate;
            // If the task already holds a device, TrySetCanceled leaves it unchanged.
            this.cancellationTokenRegistration = cancellationToken.Register(() =>
            {
                completionSource.TrySetCanceled(cancellationToken);
            });
        }

        private void Scanner_UsbDeviceAdded(object sender, UsbDeviceEventArgs e)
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

        public Task<UsbDeviceInfo> WaitAsync()
        {
            var analyzerDevice = scanner.AttachedUsbDevices.FirstOrDefault(devicePredicate);
            if (analyzerDevice is not null)
            {
                return Task.FromResult(analyzerDevice);
            }

            return completionSource.Task;
        }

        public void Dispose()
        {
            scanner.UsbDeviceAdded -= Scanner_UsbDeviceAdded;
            cancellationTokenRegistration.Dispose();
        }
    }
}
