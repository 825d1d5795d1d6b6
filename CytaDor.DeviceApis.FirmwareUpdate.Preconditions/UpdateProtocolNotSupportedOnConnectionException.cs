/*
 * Precondition failure with a fixed message for an update protocol the current connection cannot
 * carry.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Preconditions
{
    public class UpdateProtocolNotSupportedOnConnectionException : FirmwareUpdatePreconditionException
    {
        public UpdateProtocolNotSupportedOnConnectionException()
        : base("The specified firmware update protocol is not supported on the current connection.")
        {
        }
    }
}
