/*
 * Snapshot of one matched device for output: its name, serial number, firmware version text and
 * update protocol IDs. The constructor copies the protocol IDs into an array, so later changes to
 * the source sequence do not show. From awaits the device queries one after another and converts
 * the serial number and the version to strings.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using System.Linq;
using System.Threading.Tasks;

namespace CydaZo.Output
{
    public class DeviceInfo
    {
        public DeviceInfo(string name, string serialNumber, string firmwareVersion, IEnumerable<FirmwareUpdateProtocolId> protocolIds)
        {
            Name = name;
            SerialNumber = serialNumber;
            FirmwareVersion = firmwareVersion;
            FirmwareUpdateProtocolIds = protocolIds.ToArray();
        }

        public string Name { get; }
        public string SerialNumber { get; }
        public string FirmwareVersion { get; }
        public IReadOnlyList<FirmwareUpdateProtocolId> FirmwareUpdateProtocolIds { get; }

        public static async Task<DeviceInfo> From(MatchingDevice device)
        {
            var name = await device.GetNameAsync();
            var serialNumber = device.SerialNumber.ToString();
            var firmwareVersion = (await device.GetFirmwareVersionAsync()).ToString();
            var protocolIds = await device.GetFirmwareUpdateProtocolIdsAsync();

            return new DeviceInfo(name, serialNumber, firmwareVersion, protocolIds);
        }
    }
}
