/*
 * Declares one asynchronous check of firmware-update preconditions, returning a
 * ProtocolPreconditionStatus.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IProtocolPreconditionChecker
    {
        Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync();
    }
}
