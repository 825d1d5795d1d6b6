using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Carries one input report as read from the device.
    /// </summary>
    public class InputReportEventArgs : EventArgs
    {
        public InputReportEventArgs(InputReport report)
        {
            Report = report;
        }

        public InputReport Report { get; }
    }
}
