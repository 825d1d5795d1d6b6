/*
 * Waits, up to a maximum time and with cancellation, for a device in normal or DFU mode that
 * satisfies a predicate. The normal-mode predicate is asynchronous.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public interface IDeviceAwaiter
    {
        Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, 
            TimeSpan maxWait, CancellationToken cancellationToken);
        Task<IRecoverableDevice> WaitForDeviceInDfuMode(Func<IRecoverableDevice, bool> predicate, 
            TimeSpan maxWait, CancellationToken cancellationToken);
    }
}
