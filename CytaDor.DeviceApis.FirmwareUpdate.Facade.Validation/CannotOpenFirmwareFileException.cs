/*
 * Thrown with a caller-supplied message when a firmware file cannot be opened.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class CannotOpenFirmwareFileException : FirmwareUpdateException
    {
        public CannotOpenFirmwareFileException(string message) : base(message)
        {
        }
    }
}
