/*
 * Convenience overloads over IDeviceAwaiter. They fill in defaults: no cancellation, and
 * predicates that match a device by its firmware-update mode product id.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public static class IDeviceAwaiterExtensions
    {
        public static Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(this IDeviceAwaiter deviceWaiter, Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait)
        {
            return deviceWaiter.WaitForDeviceInNormalModeAsync(predicate, maxWait, CancellationToken.None);
        }

        public static Task<IFwuGnpDevice> WaitForDeviceInNormalModeWithDfuPidAsync(this IDeviceAwaiter deviceWaiter, ProductId productId, TimeSpan maxWait)
        {
            // The comparison is synchronous, so it is wrapped in a completed task to fit the async
            // predicate signature.
            return deviceWaiter.WaitForDeviceInNormalModeAsync((device) => Task.FromResult(device.FirmwareUpdateModeProductId == productId), maxWait);
        }

        public static Task<IRecoverableDevice> WaitForDeviceInDfuModeWithProductId(this IDeviceAwaiter deviceWaiter, ProductId productId, TimeSpan maxWait)
        {
            // Passes CancellationToken.None, so the caller cannot cancel this wait; it ends with a
            // match or when maxWait runs out inside the awaiter.
            return deviceWaiter.WaitForDeviceInDfuMode((device) => device.FirmwareUpdateModeProductId == productId, maxWait, CancellationToken.None);
        }
    }
}
