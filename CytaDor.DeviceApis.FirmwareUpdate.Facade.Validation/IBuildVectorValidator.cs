/*
 * Checks a firmware file's build vector against a device under a given configuration.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public interface IBuildVectorValidator
    {
        Task ValidateBuildVectorFileAsync(string firmwareFile, IFwuDevice device, BuildVectorConfiguration configuration);
    }
}
