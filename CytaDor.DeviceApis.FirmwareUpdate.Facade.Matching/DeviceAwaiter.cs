/*
 * Waits for a device to appear on an IMatchingDeviceHub, in normal mode or in DFU mode, with a
 * caller-supplied predicate choosing the device. Both public methods pass a factory to
 * WaitForDevice. WaitForDevice builds the wait handle with a token that fires on either caller
 * cancellation or the maxWait timeout, and turns a cancellation caused by the timeout into a
 * TimeoutException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public class DeviceAwaiter : IDeviceAwaiter
    {
        private readonly IMatchingDeviceHub deviceHub;

        public DeviceAwaiter(IMatchingDeviceHub deviceHub)
        {
            this.deviceHub = deviceHub;
        }

        public Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(
            Func<IFwuGnpDevice, Task<bool>> predicate,
            TimeSpan maxWait,
            CancellationToken cancellationToken)
        {
            return WaitForDevice(
                token => new DeviceWaitHandle(deviceHub, predicate, token),
                maxWait,
                cancellationToken);
        }

        public Task<IRecoverableDevice> WaitForDeviceInDfuMode(
            Func<IRecoverableDevice, bool> predicate,
            TimeSpan maxWait,
            CancellationToken cancellationToken)
        {
            return WaitForDevice(
                token => new DfuModeDeviceWaitHandle(deviceHub, predicate, token),
                maxWait,
                cancellationToken);
        }

        private static async Task<T> WaitForDevice<T>(
            Func<CancellationToken, IDeviceWaitHandle<T>> createWaitHandle,
            TimeSpan maxWait,
            CancellationToken cancellationToken)
        {
            // The timeout starts counting here, so maxWait also covers the time spent constructing
            // the wait handle. The using blocks dispose the handle and both token sources on every
            // exit path.
            using (var timeoutToken = new CancellationTokenSource(maxWait))
            using (var combinedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutToken.Token))
            using (var waitHandle = createWaitHandle(combinedCancellation.Token))
            {
                try
                {
                    return await waitHandle.WaitAsync();
                }
                catch (OperationCanceledException)
                {
                    // If the timeout has fired, the result is a TimeoutException even when the
                    // caller also cancelled. If only the caller's token fired, the original
                    // OperationCanceledException is rethrown with its stack.
                    if (timeoutToken.IsCancellationRequested)
                    {
                        throw new TimeoutException("The device was not detected within the allotted time.");
                    }

                    throw;
                }
            }
        }
    }
}
