using System;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    ///     Watches device change events in Microsoft Windows for one or more device interface classes.
    /// <para />
    ///     Interface classes, such as audio or network, are categories of device that use the same communications protocol.
    ///     <para />
    ///     By default,
    ///     a watcher discovers all device classes.
    ///     <para />
    ///     Call <see cref="ListenFor" /> to restrict the watcher to specific classes.
    /// </summary>
    public interface IDeviceInterfaceWatcher : IDisposable
    {
        event EventHandler<DeviceEventArgs> DeviceAdded;
        event EventHandler<DeviceEventArgs> DeviceRemoved;

        /// <summary>
        /// Limits later events to the interface classes in the configuration.
        /// </summary>
        void ListenFor(DeviceInterfaceWatcherConfiguration configuration);
    }
}
