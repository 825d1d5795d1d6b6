/*
 * Enumerates connected devices through the device hub and logs their names and the enumeration
 * time. Devices that share a serial number are merged into one DeviceGroup, so each serial number
 * appears only once to the matcher.
 */
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Devices.Matching
{
    public class MatchingDeviceRepository : IMatchingDeviceRepository
    {
        private readonly ILogger logger;
        private readonly IMatchingDeviceHub matchingDeviceHub;

        public MatchingDeviceRepository(ILogger logger, IMatchingDeviceHub matchingDeviceHub)
        {
            this.logger = logger;
            this.matchingDeviceHub = matchingDeviceHub;
        }

        public async Task<IReadOnlyList<MatchingDevice>> GetAvailableDevicesAsync()
        {
            var timer = Stopwatch.StartNew();
            // The hub is started before its device list is read, and the stopwatch's enumeration
            // time includes this start.
            await matchingDeviceHub.StartAsync();
            var allDevices = matchingDeviceHub.GetDevices();
            logger.LogDebug($"Device enumeration completed in {timer.Elapsed}");

            // Names are fetched one device at a time, before grouping, so the log lists every
            // device separately even when several share a serial number.
            await LogAvailableDevices(allDevices);
            return allDevices
                .GroupBy(d => d.SerialNumber)
                .Select(CreateDeviceGroups)
                .ToArray();
        }

        private async Task LogAvailableDevices(IEnumerable<MatchingDevice> devices)
        {
            var deviceNames = new List<string>();

            foreach (var device in devices)
            {
                deviceNames.Add(await device.GetNameAsync());
            }

            string message = "Available devices for matching: " + string.Join(", ", deviceNames);
            logger.LogDebug(message);
        }

        private static MatchingDevice CreateDeviceGroups(IGrouping<SerialNumber, MatchingDevice> deviceGroup)
        {
            // A serial number seen on two or more devices becomes a DeviceGroup keyed by that
            // number; a lone device is returned unchanged.
            return deviceGroup.Count() > 1 ? new DeviceGroup(deviceGroup.Key, deviceGroup) : deviceGroup.First();
        }
    }
}
