/*
 * Declares a disposable source of device added and removed notifications with a separate
 * Initialize step.
 */
using System;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Listening
{
    public interface IDeviceChangeListener : IDisposable
    {
        void Initialize();

        event EventHandler<DeviceEventArgs> DeviceAdded;

        event EventHandler<DeviceEventArgs> DeviceRemoved;
    }
}
