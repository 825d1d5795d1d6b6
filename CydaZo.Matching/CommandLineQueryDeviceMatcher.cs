/*
 * Passes the query from the provider to the device matcher. Each call asks the provider again, so
 * every lookup reflects the current settings; one method returns all matches and the other returns
 * a single match.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CydaZo.Devices.Matching;

namespace CydaZo.Matching
{
    internal class CommandLineQueryDeviceMatcher : ICommandLineQueryDeviceMatcher
    {
        private readonly IDeviceMatcher deviceMatcher;
        private readonly IDeviceQueryProvider deviceQueryProvider;

        public CommandLineQueryDeviceMatcher(IDeviceMatcher deviceMatcher, IDeviceQueryProvider deviceQueryProvider)
        {
            this.deviceMatcher = deviceMatcher;
            this.deviceQueryProvider = deviceQueryProvider;
        }

        public Task<IReadOnlyList<MatchingDevice>> GetAllMatchingDevicesAsync()
        {
            return deviceMatcher.GetAllMatchingDevicesAsync(deviceQueryProvider.GetDeviceQuery());
        }

        public Task<MatchingDevice> GetMatchingDeviceAsync()
        {
            return deviceMatcher.GetMatchingDeviceAsync(deviceQueryProvider.GetDeviceQuery());
        }
    }
}
