/*
 * Exception with only a message and an optional inner exception; it holds no data beyond what
 * Exception already carries.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class DeferUpdateNotSupportedByDeviceException : Exception
    {
        public DeferUpdateNotSupportedByDeviceException(string message) : base(message)
        {
        }

        public DeferUpdateNotSupportedByDeviceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
