/*
 * Produces a downgrade validator from the stored firmware version constraints.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public interface IFirmwareConstraintsService
    {
        IDowngradeValidator LoadConstraints();
    }
}
