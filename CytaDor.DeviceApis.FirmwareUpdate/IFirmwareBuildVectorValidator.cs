/*
 * Loads a build vector from a zip file and checks it against a configuration; both calls report an
 * optional precondition status code.
 */
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFirmwareBuildVectorValidator
    {
        FirmwareBuildVector Load(string zipFilename, out PreconditionStatusCode? statusCode);
        PreconditionStatusCode? Validate(FirmwareBuildVector buildVector, FirmwareBuildVectorConfiguration buildVectorConfiguration);
    }
}
