/*
 * Event data carrying a main usage page, the value usage involved and its value as raw bytes.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class HidValueArrayInputEventArgs : EventArgs
    {
        public UsagePage MainUsagePage { get; set; }

        public ValueUsage UsageInfo { get; set; }

        public byte[] Value { get; set; }
    }
}
