/*
 * Event data carrying a main usage page, the button usage involved and its boolean value.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class HidButtonInputEventArgs : EventArgs
    {
        public UsagePage MainUsagePage { get; set; }

        public ButtonUsage UsageInfo { get; set; }

        public bool Value { get; set; }
    }
}
