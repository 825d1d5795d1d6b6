using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// A HID report could not be read, filled or sent.
    /// </summary>
    public class HidReportException : Exception
    {
        public HidReportException(string message)
            : base(message)
        {
        }
    }
}
