/*
 * PanaCastRebootChecker throws this when the device does not answer within its timeout after a
 * reboot.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast
{
    public class RebootTimeoutException : Exception
    {
        public RebootTimeoutException() : base("Device was not detected after reboot")
        {
        }
    }
}
