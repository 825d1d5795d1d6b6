/*
 * Loads one device repository from one or more device info file paths.
 */
namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public interface IDeviceInfoParser
    {
        IDeviceFwuInfoRepository LoadFrom(params string[] deviceInfoPaths);
    }
}
