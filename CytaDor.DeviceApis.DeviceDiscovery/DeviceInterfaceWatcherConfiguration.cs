using System.Collections.Generic;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// The device interface classes a watcher reports; with none given it reports every device.
    /// </summary>
    public class DeviceInterfaceWatcherConfiguration
    {
        public DeviceInterfaceWatcherConfiguration(params DeviceInterfaceClass[] interfaceClasses)
        {
            InterfaceClasses = interfaceClasses ?? new DeviceInterfaceClass[0];
        }

        public IReadOnlyList<DeviceInterfaceClass> InterfaceClasses { get; }
    }
}
