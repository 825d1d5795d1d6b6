/*
 * Exception for a failed firmware update, carrying a message supplied by the caller.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareUpdateFailedException : FirmwareUpdateException
    {
        public FirmwareUpdateFailedException(string message) : base(message)
        {
        }
    }
}
