/*
 * Exception signalling that the firmware is already current, with a fixed message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareAlreadyUpToDateException : FirmwareUpdateException
    {
        public FirmwareAlreadyUpToDateException()
            : base("Firmware is already up-to-date")
        {
        }
    }
}
