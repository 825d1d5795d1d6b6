/*
 * Reports firmware-update preconditions as met without checking anything, returning an already
 * completed task that holds an Ok status.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    internal class NoPreconditionChecker : IProtocolPreconditionChecker
    {
        public Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            return Task.FromResult(ProtocolPreconditionStatus.Ok());
        }
    }
}
