/*
 * Raised for discovery failures; the hub's retry loop logs its message and tries the factory
 * again.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    public class DeviceDiscoveryException : Exception
    {
        public DeviceDiscoveryException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DeviceDiscoveryException(string message) : base(message)
        {
        }
    }
}
