/*
 * Looks up the firmware version intervals allowed for a product, device type and pair of ids. An
 * empty list means no constraint matched.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public interface IFwVersionConstraintsRepository
    {
        IReadOnlyList<FirmwareInterval> GetAllowedFirmwareVersionIntervals(ProductId usbProductId, DeviceType deviceType, FirmwareCompatibilityVersion firmwareCompatibility);
    }
}
