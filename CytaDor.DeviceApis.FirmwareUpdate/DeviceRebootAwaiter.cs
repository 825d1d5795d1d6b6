/*
 * Base for waiting out a device reboot. Subclasses supply how to find the device back in normal
 * mode. The shared disconnect wait polls the device until it stops answering, bounded by both
 * maxWait and the caller's token.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public abstract class DeviceRebootAwaiter
    {
        /// <summary>
        /// Waits for the device to come back in the desired state.
        /// </summary>
        public abstract Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait, CancellationToken cancellationToken);

        public virtual async Task WaitForDeviceDisconnectAsync(IFwuGnpDevice device, TimeSpan maxWait, CancellationToken cancellationToken)
        {
            using var timeoutToken = new CancellationTokenSource(maxWait);
            // With linked tokens, either the caller's token or the maxWait timer stops the poll
            // loop.
            using var combinedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutToken.Token);

            using var waitHandle = new DeviceDisconnectWaitHandle(device, combinedCancellation.Token);

            try
            {
                await waitHandle.WaitAsync();
            }
            catch (OperationCanceledException)
            {
                // The timeout source tells a timeout apart from caller cancellation. If both have
                // fired, the timeout wins and a TimeoutException is thrown; otherwise the original
                // cancellation is rethrown.
                if (timeoutToken.IsCancellationRequested)
                {
                    throw new TimeoutException("The device did not disconnect within the allotted time.");
                }

                throw;
            }
        }
    }
}
