/*
 * Declares the pre-update build vector check; the void signature leaves failures to exceptions, as
 * the BuildVectorValidator implementation throws them.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;

namespace CydaZo.FirmwareUpdate
{
    public interface IBuildVectorValidator 
    {
        /// <summary>
        /// Validate the build vector
        /// </summary>
        void ValidateBuildVectorFile(
            FwVersionConstraints constraints,
            string firmwareFile, 
            IUpdateableDevice device, 
            int language, 
            int region, 
            int tuneRegion);
    }
}
