/*
 * Waits for the first HID device matching a predicate by bridging the scanner's HID-added event to
 * a task. Construction subscribes the handler and ties the token to the completion source, which
 * either the handler or cancellation completes. WaitAsync prefers a device already in the attached
 * HID list and otherwise hands back the pending task; disposing detaches both the handler and the
 * token callback.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    internal class UsbHidDeviceWaitHandle : IDisposable
    {
        private readonly IUsbDeviceScanner _scanner;
        private readonly Func<UsbHidDeviceInfo, bool> _devicePredicate;
        private readonly TaskCompletionSource<UsbHidDeviceInfo> _completionSource = new TaskCompletionSource<UsbHidDeviceInfo>();
        private readonly CancellationTokenRegistration _cancellationTokenRegistration;

        public UsbHidDeviceWaitHandle(
            IUsbDeviceScanner scanner,
            Func<UsbHidDeviceInfo, bool> devicePredicate,
            CancellationToken cancellationToken)
        {
            scanner.UsbHidDeviceAdded += Scanner_UsbHidDeviceAdded;
            _scanner = scanner;
            _devicePredicate = devicePredicate;
            // If the token is already canceled, Register runs this callback at once, so the task
            // is canceled before WaitAsync is called.
            _cancellationTokenRegistration = cancellationToken.Register(() =>
            {
                _completionSource.SetCanceled();
            });
        }

        private void Scanner_UsbHidDeviceAdded(object sender, UsbHidDeviceEventArgs e)
        {
            try
            {
                if (_completionSource.Task.IsCompleted)
                {
                    return;
                }
                if (_devicePredicate(e.Device))
                {
                    // Continuations of a plain TaskCompletionSource may run synchronously here, on
                    // the thread raising the event.
                    _completionSource.SetResult(e.Device);
                }
            }
            catch
            {
                // Make sure that if this event is called from a background thread,
                // it doesn't crash.
            }
        }

        public Task<UsbHidDeviceInfo> WaitAsync()
        {
            var existingDevice = _scanner.AttachedHidDevices.FirstOrDefault(_devicePredicate);
            if (existingDevice != null)
            {
                return Task.FromResult(existingDevice);
            }
            return _completionSource.Task;
        }

        public void Dispose()
        {
            _scanner.UsbHidDeviceAdded -= Scanner_UsbHidDeviceAdded;
            _cancellationTokenRegistration.Dispose();
        }
    }
}
