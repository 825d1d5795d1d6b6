/*
 * Gives consumers the firmware configuration without tying them to a concrete settings class.
 */
namespace CydaZo.Configuration
{
    public interface IFirmwareConfiguration
    {
        FirmwareConfiguration FirmwareConfiguration { get; }
    }
}
