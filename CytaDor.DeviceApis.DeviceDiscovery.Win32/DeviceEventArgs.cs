/*
 * Carries one device instance with an event; the constructor rejects a null device with
 * ArgumentNullException.
 */
using System;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceEventArgs : EventArgs
    {
        public DeviceEventArgs(DeviceInstance device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public DeviceInstance Device { get; }
    }
}
