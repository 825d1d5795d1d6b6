using System.Collections.Generic;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public interface IFwVersionConstraintsRepository
    {
        IReadOnlyList<FirmwareInterval> GetAllowedFirmwareVersionIntervals(ProductId usbProductId, DeviceType deviceType, FirmwareCompatibilityVersion firmwareCompatibility);
    }
}
