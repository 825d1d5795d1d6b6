/*
 * Detects that a device has gone away by polling it. WaitAsync asks the device for its firmware
 * version at its primary address about once per second and returns as soon as a request throws.
 * The token given to the constructor is checked before each poll, so cancellation comes out of
 * WaitAsync as an OperationCanceledException. Dispose releases the callback registered on that
 * token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    internal class DeviceDisconnectWaitHandle : IDeviceDisconnectWaitHandle, IDisposable
    {
        private static readonly TimeSpan DevicePollingInterval = TimeSpan.FromSeconds(1);

        private readonly CancellationToken cancellationToken;
        private readonly CancellationTokenRegistration cancellationTokenRegistration;
        private readonly IFwuGnpDevice device;
        private readonly TaskCompletionSource<IFwuGnpDevice> completionSource = new TaskCompletionSource<IFwuGnpDevice>();

        public DeviceDisconnectWaitHandle(IFwuGnpDevice device, CancellationToken cancellationToken)
        {
            this.device = device;
            this.cancellationToken = cancellationToken;

            cancellationTokenRegistration = cancellationToken.Register(() => completionSource.TrySetCanceled());
        }

        public async Task WaitAsync()
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    await device.GetFirmwareVersionAsync(device.PrimaryGnpAddress);
                }
                catch (Exception)
                {
                    // Failed to communicate with device, meaning it is gone
                    break;
                }

                // The delay does not take the token, so a cancellation during the delay is noticed
                // at the next loop check, up to one interval later.
                await Task.Delay(DevicePollingInterval);
            }
        }

        public void Dispose()
        {
            cancellationTokenRegistration.Dispose();
        }
    }
}
