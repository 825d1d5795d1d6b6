/*
 * BuildVectorValidator throws this when a downgrade is found and the constraints disallow it.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class DowngradeNotAllowedException : FirmwareUpdateException
    {
        public DowngradeNotAllowedException(string message) : base(message)
        {
        }
    }
}
