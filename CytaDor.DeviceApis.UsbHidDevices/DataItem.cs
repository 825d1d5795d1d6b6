using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The value of one data (non-switch) usage read from a report.
    /// </summary>
    internal class DataItem
    {
        public DataItem(Usage usage, byte[] data)
        {
            Usage = usage;
            Data = data;
        }

        public Usage Usage { get; }

        public byte[] Data { get; }
    }
}
