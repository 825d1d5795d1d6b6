/*
 * Creates a device interface watcher set up from the given configuration.
 */
namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceWatcherFactory
    {
        IDeviceInterfaceWatcher CreateInterfaceWatcher(
            DeviceInterfaceWatcherConfiguration configuration
        );
    }
}
