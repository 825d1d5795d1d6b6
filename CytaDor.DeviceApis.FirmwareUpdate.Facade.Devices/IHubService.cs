/*
 * Switches a hub into DFU mode and returns it as a recoverable device.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public interface IHubService
    {
        Task<IRecoverableDevice> SetHubInDfuModeAsync(IDevice fwuDevice);
    }
}
