/*
 * Checks asynchronously whether a firmware update may proceed, given a zip file, a build vector
 * configuration and a protocol ID that may be null.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;

namespace CydaZo.Preconditions
{
    public interface IPreconditionChecker
    {
        Task<PreconditionStatus> CheckFirmwareUpdatePreconditionsAsync(
            FirmwareUpdateProtocolId? protocolId,
            string zipFilename,
            BuildVectorConfiguration configuration);
    }
}
