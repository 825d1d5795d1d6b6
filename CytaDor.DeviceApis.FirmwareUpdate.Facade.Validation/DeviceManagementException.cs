/*
 * Device management error with a caller message; it derives from plain Exception.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class DeviceManagementException : Exception
    {
        public DeviceManagementException(string message) : base(message)
        {
        }
    }
}
