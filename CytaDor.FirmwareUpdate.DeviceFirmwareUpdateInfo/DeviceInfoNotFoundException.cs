/*
 * Raised when a device info path does not exist, naming that path in the message.
 */
using System;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class DeviceInfoNotFoundException : Exception
    {
        public DeviceInfoNotFoundException(string filename) : base($"Unable to find file {filename}")
        {
        }
    }
}
