/*
 * Gives consumers the device discovery configuration without tying them to a concrete settings
 * class.
 */
namespace CydaZo.Configuration
{
    public interface IDeviceDiscoveryConfiguration
    {
        DeviceDiscoveryConfiguration DeviceDiscovery { get; }
    }
}
