/*
 * Gives code that only needs device discovery settings access to that option group.
 */
namespace CydaZo.Configuration
{
    public interface IDeviceDiscoveryConfiguration
    {
        DeviceDiscoveryConfiguration DeviceDiscovery { get; }
    }
}
