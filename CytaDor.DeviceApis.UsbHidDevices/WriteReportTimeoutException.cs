/*
 * Exception for a HID report write that did not finish in time; the message includes the timeout.
 */
namespace CytaDor.DeviceApis.UsbHidDevices
{
    using System;

    public class WriteReportTimeoutException : Exception
    {
        public WriteReportTimeoutException(TimeSpan timeout)
            : base($"The HID report write operation was not completed within the allotted time: {timeout}")
        {
        }
    }
}
