/*
 * Extends the firmware constraints contract with the language pack option group, which
 * FwuConfiguration implements.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;

namespace CydaZo.Configuration
{
    public interface IFirmwareConfiguration : IFirmwareConstraintsConfiguration
    {
        FirmwareConfiguration FirmwareConfiguration { get; }
    }
}
