/*
 * Resolves a DeviceQuery asynchronously, either to one matching device or to a read-only list of
 * every matching device.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
namespace CydaZo.Devices.Matching
{
    public interface IDeviceMatcher
    {
        Task<MatchingDevice> GetMatchingDeviceAsync(DeviceQuery query);
        Task<IReadOnlyList<MatchingDevice>> GetAllMatchingDevicesAsync(DeviceQuery query);
    }
}
