/*
 * Carries one DeviceDiscoveryError to handlers of a hub's DeviceDiscoveryError event.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public class DeviceDiscoveryErrorEventArgs : EventArgs
    {
        public DeviceDiscoveryErrorEventArgs(DeviceDiscoveryError error)
        {
            Error = error;
        }

        public DeviceDiscoveryError Error { get; }
    }
}
