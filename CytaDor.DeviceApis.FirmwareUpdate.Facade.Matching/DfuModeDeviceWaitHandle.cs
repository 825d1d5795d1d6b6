/*
 * Waits for a device in firmware-update mode whose target is an `IRecoverableDevice` accepted by a
 * synchronous predicate. It first scans devices already on the hub, then waits for the hub's
 * `DeviceAdded` event. The first match completes the completion source; cancelling the token
 * cancels it instead. `Dispose` must be called to unsubscribe from the hub and drop the token
 * registration.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    internal class DfuModeDeviceWaitHandle : IDeviceWaitHandle<IRecoverableDevice>
    {
        private readonly IMatchingDeviceHub deviceHub;
        private readonly Func<IRecoverableDevice, bool> devicePredicate;
        private readonly CancellationTokenRegistration cancellationTokenRegistration;
        private readonly TaskCompletionSource<IRecoverableDevice> completionSource = new TaskCompletionSource<IRecoverableDevice>();
        private bool disposedValue;

        public DfuModeDeviceWaitHandle(IMatchingDeviceHub deviceHub, Func<IRecoverableDevice, bool> devicePredicate, CancellationToken cancellationToken)
        {
            this.deviceHub = deviceHub;
            this.devicePredicate = devicePredicate;
            this.cancellationTokenRegistration = cancellationToken.Register(() => this.completionSource.TrySetCanceled(cancellationToken));

            // Subscribing here, before `WaitAsync` scans, means a device added between
            // construction and the scan still completes the wait.
            deviceHub.DeviceAdded += this.DeviceHub_DeviceAdded;
        }

        private void DeviceHub_DeviceAdded(object sender, MatchingDeviceEventArgs e)
        {
            // Once a result or cancellation is set, later arrivals are ignored without evaluating
            // the predicate.
            if (this.completionSource.Task.IsCompleted)
            {
                return;
            }

            IRecoverableDevice matchingDevice = this.TryMatchDevice(e.Device);
            if (matchingDevice != null)
            {
                this.completionSource.TrySetResult(matchingDevice);
            }
        }

        public async Task<IRecoverableDevice> WaitAsync()
        {
            // An already-present match returns at once. Otherwise this waits for the event or
            // cancellation, which surfaces as `TaskCanceledException`.
            return this.TryFindExistingDevice() ?? await this.completionSource.Task;
        }

        private IRecoverableDevice TryFindExistingDevice()
        {
            return this.deviceHub.GetDevices().Select(this.TryMatchDevice).FirstOrDefault(d => d != null);
        }

        private IRecoverableDevice TryMatchDevice(MatchingDevice matchingDevice)
        {
            // Any exception from lookup or the predicate counts as no match, which also keeps the
            // event handler from throwing.
            try
            {
                if (matchingDevice.TryGetTargetDevice(out IFwuDevice targetDevice))
                {
                    if (targetDevice is IRecoverableDevice recoverableDevice && this.devicePredicate(recoverableDevice))
                    {
                        return recoverableDevice;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    // Without this, the hub keeps a reference to the handle and keeps invoking the
                    // handler after the wait ends.
                    this.deviceHub.DeviceAdded -= this.DeviceHub_DeviceAdded;
                    this.cancellationTokenRegistration.Dispose();
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
