/*
 * BuildVectorValidator throws this when a file's minimum updater version is exactly
 * 999.999.999.999.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareUpdateNotSupportedForDeviceException : FirmwareUpdateException
    {
        public FirmwareUpdateNotSupportedForDeviceException() : base(
            "Firmware update for this device is not supported on Windows")
        {
        }
    }
}
