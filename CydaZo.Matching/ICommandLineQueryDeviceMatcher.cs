/*
 * Matches devices without taking a query argument, unlike IDeviceMatcher, and returns one matching
 * device or all of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Matching
{
    public interface ICommandLineQueryDeviceMatcher
    {
        Task<MatchingDevice> GetMatchingDeviceAsync();
        Task<IReadOnlyList<MatchingDevice>> GetAllMatchingDevicesAsync();
    }
}
