/*
 * Failure to start a firmware update, with either a default message or a caller-supplied one.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FailedToStartUpdateException : FirmwareUpdateException
    {
        public FailedToStartUpdateException() : base("Failed to start firmware update")
        {
        }

        public FailedToStartUpdateException(string message) : base(message)
        {
        }
    }
}
