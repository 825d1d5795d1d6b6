/*
 * Device matching error with a caller message; it derives from plain Exception.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class DeviceMatchingException : Exception
    {
        public DeviceMatchingException(string message) : base(message)
        {
        }
    }
}
