/*
 * Supplies, asynchronously, a read-only list of the devices available for matching.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Devices.Matching
{
    public interface IMatchingDeviceRepository
    {
        Task<IReadOnlyList<MatchingDevice>> GetAvailableDevicesAsync();
    }
}
