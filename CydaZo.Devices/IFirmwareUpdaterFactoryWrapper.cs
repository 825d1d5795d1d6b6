/*
 * Creates a firmware updater for a matched device and firmware file and wraps it in a creation
 * result. One overload names the update protocol explicitly, while the other takes no protocol
 * argument.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.Devices
{
    public interface IFirmwareUpdaterFactoryWrapper
    {
        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(
            MatchingDevice device,
            string firmwareFile,
            FirmwareUpdateProtocolId protocolId);

        Task<FirmwareUpdaterCreationResult> GetFirmwareUpdaterAsync(
            MatchingDevice device,
            string firmwareFile);
    }
}
