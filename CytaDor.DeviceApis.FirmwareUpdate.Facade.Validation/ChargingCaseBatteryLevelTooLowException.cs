/*
 * Exception for a charging case battery too low to finish an update, with a fixed message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class ChargingCaseBatteryLevelTooLowException : FirmwareUpdateException
    {
        public ChargingCaseBatteryLevelTooLowException()
          : base("Charging Case battery level too low to complete update")
        {
        }
    }
}
