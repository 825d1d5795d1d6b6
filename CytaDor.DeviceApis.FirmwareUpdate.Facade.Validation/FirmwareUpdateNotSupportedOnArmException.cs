/*
 * Signals that firmware update is not supported on an ARM processor, using a fixed message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareUpdateNotSupportedOnArmException : FirmwareUpdateException
    {
        public FirmwareUpdateNotSupportedOnArmException() : base(
            "Error: Firmware update for this device is not supported on ARM processor")
        {
        }
    }
}
