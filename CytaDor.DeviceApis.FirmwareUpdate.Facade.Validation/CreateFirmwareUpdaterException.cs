/*
 * Thrown with a caller-supplied message when creating a firmware updater fails.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class CreateFirmwareUpdaterException : FirmwareUpdateException
    {
        public CreateFirmwareUpdaterException(string message) : base(message)
        {
        }
    }
}
