/*
 * Precondition failure naming a tune region id missing from the build vector; the RegionId
 * overload passes its Value to the int one, so both give the same message.
 */
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.Preconditions
{
    public class TuneRegionNotFoundInBuildVectorException : FirmwareUpdatePreconditionException
    {
        public TuneRegionNotFoundInBuildVectorException(int region) : base(string.Format("The region id {0} was not found in the build vector", region))
        { }

        public TuneRegionNotFoundInBuildVectorException(RegionId region) : this(region.Value)
        { }
    }
}
