/*
 * Exception for a headset that is not docked, carrying a message supplied by the caller.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class HeadsetNotDockedException : FirmwareUpdateException
    {
        public HeadsetNotDockedException(string message)
            : base(message)
        {
        }
    }
}
