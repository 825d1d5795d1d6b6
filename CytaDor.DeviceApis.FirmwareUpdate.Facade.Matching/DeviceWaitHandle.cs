/*
 * Waits for a connected device whose target is an `IFwuGnpDevice` accepted by an async predicate.
 * It rescans the whole hub once a second until a match appears. The token is checked before each
 * scan and also interrupts the delay. `Dispose` releases the token registration.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.Facade.Helpers;

    internal class DeviceWaitHandle : IDeviceWaitHandle<IFwuGnpDevice>
    {
        /// <summary>
        /// Pause between full hub scans when no device matched.
        /// </summary>
        private static readonly TimeSpan DevicePollingInterval = TimeSpan.FromSeconds(1);

        private readonly IMatchingDeviceHub deviceHub;
        private readonly Func<IFwuGnpDevice, Task<bool>> devicePredicate;
        private readonly CancellationToken cancellationToken;
        private readonly CancellationTokenRegistration cancellationTokenRegistration;
        private readonly TaskCompletionSource<IFwuGnpDevice> completionSource = new TaskCompletionSource<IFwuGnpDevice>();
        private bool disposedValue;

        public DeviceWaitHandle(IMatchingDeviceHub deviceHub, Func<IFwuGnpDevice, Task<bool>> devicePredicate, CancellationToken cancellationToken)
        {
            this.deviceHub = deviceHub;
            this.devicePredicate = devicePredicate;
            this.cancellationToken = cancellationToken;
            this.cancellationTokenRegistration = cancellationToken.Register(() => this.completionSource.TrySetCanceled(cancellationToken));
        }

        public async Task<IFwuGnpDevice> WaitAsync()
        {
            IFwuGnpDevice matchingDevice = null;
            while (matchingDevice == null)
            {
                // Checked at the top of each pass, so cancellation between scans throws
                // `OperationCanceledException` instead of rescanning.
                this.cancellationToken.ThrowIfCancellationRequested();
                matchingDevice = await this.TryFindExistingDeviceAsync();

                if (matchingDevice == null)
                {
                    // Passing the token makes the delay end early with a cancellation exception
                    // when cancelled mid-wait.
                    await Task.Delay(DevicePollingInterval, this.cancellationToken);
                }
            }

            return matchingDevice;
        }

        private async Task<IFwuGnpDevice> TryFindExistingDeviceAsync()
        {
            // A null result means no device matched in this scan. `FirstOrDefault` takes the first
            // non-null mapped result.
            return (await this.deviceHub.GetDevices().SelectAsync(this.TryMatchDeviceAsync)).FirstOrDefault(d => d != null);
        }

        private async Task<IFwuGnpDevice> TryMatchDeviceAsync(MatchingDevice matchingDevice)
        {
            IFwuGnpDevice normalModeDevice = null;
            // Exceptions from target lookup or the predicate are swallowed and treated as no
            // match, so one faulty device cannot abort the scan.
            try
            {
                // The assignment inside the condition sets `normalModeDevice` only when the target
                // device is an `IFwuGnpDevice`.
                if (matchingDevice.TryGetTargetDevice(out IFwuDevice targetDevice) && (normalModeDevice = targetDevice as IFwuGnpDevice) != null)
                {
                    if (await this.devicePredicate(normalModeDevice))
                    {
                        return normalModeDevice;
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
            // The flag makes repeated `Dispose` calls harmless.
            if (!this.disposedValue)
            {
                if (disposing)
                {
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
