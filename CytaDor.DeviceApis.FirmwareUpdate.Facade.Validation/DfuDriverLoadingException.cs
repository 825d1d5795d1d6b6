/*
 * Exception for a driver loading failure, carrying a message supplied by the caller.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class DfuDriverLoadingException : FirmwareUpdateException
    {
        public DfuDriverLoadingException(string message)
            : base(message)
        {
        }
    }
}
