/*
 * Exposes device identification settings together with the inherited device discovery
 * configuration.
 */
using CydaZo.Configuration;

namespace CydaZo.Commands
{
    public interface IDeviceMatchConfiguration : IDeviceDiscoveryConfiguration
    {
        DeviceIdentificationSettings DeviceIdentificationSettings { get; }
    }
}
