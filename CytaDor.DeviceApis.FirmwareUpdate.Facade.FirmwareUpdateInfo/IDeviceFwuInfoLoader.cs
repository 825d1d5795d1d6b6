/*
 * Loads the default repository of per-device firmware update information.
 */
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public interface IDeviceFwuInfoLoader
    {
        IDeviceFwuInfoRepository LoadDefaultDeviceFwuInfo();
    }
}
