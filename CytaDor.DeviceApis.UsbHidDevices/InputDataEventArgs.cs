using System;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Carries the bytes of one data item of an input report.
    /// </summary>
    public class InputDataEventArgs : EventArgs
    {
        public InputDataEventArgs(Usage usage, byte[] value)
        {
            Usage = usage;
            Value = value;
        }

        public Usage Usage { get; }

        public byte[] Value { get; }
    }
}
