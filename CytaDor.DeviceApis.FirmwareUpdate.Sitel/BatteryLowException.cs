/*
 * Exception that carries only the message passed to its constructor.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    public class BatteryLowException : Exception
    {
        public BatteryLowException(string message) : base(message) { }
    }
}
