namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceWatcherFactory : IDeviceWatcherFactory
    {
        private readonly IDeviceInstanceSearcher instanceSearcher;

        public DeviceWatcherFactory(IDeviceInstanceSearcher instanceSearcher)
        {
            this.instanceSearcher = instanceSearcher;
        }

        public IDeviceInterfaceWatcher CreateInterfaceWatcher(DeviceInterfaceWatcherConfiguration configuration)
        {
            return new DeviceInterfaceWatcher(instanceSearcher, configuration);
        }
    }
}
