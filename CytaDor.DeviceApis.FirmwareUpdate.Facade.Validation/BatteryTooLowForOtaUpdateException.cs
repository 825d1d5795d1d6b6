/*
 * Exception for a battery level too low for an OTA update, with a fixed message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class BatteryTooLowForOtaUpdateException : FirmwareUpdateException
    {
        public BatteryTooLowForOtaUpdateException()
            : base("Battery level too low for OTA update")
        {
        }
    }
}
