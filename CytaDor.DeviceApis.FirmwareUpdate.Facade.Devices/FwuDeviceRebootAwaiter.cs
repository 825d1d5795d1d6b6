/*
 * Fills in the wait-for-normal-mode step of the abstract DeviceRebootAwaiter. It hands the
 * predicate, time limit and cancellation token unchanged to an injected IDeviceAwaiter, and keeps
 * no state beyond that dependency.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class FwuDeviceRebootAwaiter : DeviceRebootAwaiter
    {
        private readonly IDeviceAwaiter deviceAwaiter;

        public FwuDeviceRebootAwaiter(IDeviceAwaiter deviceAwaiter)
        {
            this.deviceAwaiter = deviceAwaiter;
        }

        public override Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait, CancellationToken cancellationToken)
        {
            return deviceAwaiter.WaitForDeviceInNormalModeAsync(predicate, maxWait, cancellationToken);
        }
    }
}
