/*
 * Turns the scanner's device-added event into a task for the first USB device that matches a
 * predicate. The constructor subscribes to the event and links the token to the shared completion
 * source, which the handler completes on a match. WaitAsync returns an already attached match or
 * that pending task. Dispose unsubscribes and drops the token registration, after which events no
 * longer complete it.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    internal class UsbDeviceWaitHandle : IDisposable
    {
        private readonly IUsbDeviceScanner _scanner;
        private readonly Func<UsbDeviceInfo, bool> _devicePredicate;
        private readonly TaskCompletionSource<UsbDeviceInfo> _completionSource = new TaskCompletionSource<UsbDeviceInfo>();
        private readonly CancellationTokenRegistration _cancellationTokenRegistration;

        public UsbDeviceWaitHandle(
            IUsbDeviceScanner scanner,
            Func<UsbDeviceInfo, bool> devicePredicate,
            CancellationToken cancellationToken)
        {
            // Subscribing here, before WaitAsync checks attached devices, means a device arriving
            // between the two is still seen by one path.
            scanner.UsbDeviceAdded += Scanner_UsbDeviceAdded;
            _scanner = scanner;
            _devicePredicate = devicePredicate;
            _cancellationTokenRegistration = cancellationToken.Register(() =>
            {
                _completionSource.SetCanceled();
            });
        }

        private void Scanner_UsbDeviceAdded(object sender, UsbDeviceEventArgs e)
        {
            try
            {
                // Skips work after completion, since a second SetResult on the same source would
                // throw.
                if (_completionSource.Task.IsCompleted)
                {
                    return;
                }
                if (_devicePredicate(e.Device))
                {
                    _completionSource.SetResult(e.Device);
                }
            }
            catch
            {
                // Make sure that if this event is called from a background thread,
                // it doesn't crash.
            }
        }

        public Task<UsbDeviceInfo> WaitAsync()
        {
            var existingDevice = _scanner.AttachedUsbDevices.FirstOrDefault(_devicePredicate);
            if (existingDevice != null)
            {
                return Task.FromResult(existingDevice);
            }
            return _completionSource.Task;
        }

        public void Dispose()
        {
            _scanner.UsbDeviceAdded -= Scanner_UsbDeviceAdded;
            _cancellationTokenRegistration.Dispose();
        }
    }
}
