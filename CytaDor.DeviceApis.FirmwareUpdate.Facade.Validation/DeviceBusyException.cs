/*
 * Signals that a device is busy. The parameterless constructor supplies a default message, and
 * PanaCastFwUpdater throws it for a streaming camera.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class DeviceBusyException : FirmwareUpdateException
    {
        public DeviceBusyException() : this("The device is busy and cannot be firmware updated")
        {
        }

        public DeviceBusyException(string message) : base(message)
        {
        }
    }
}
