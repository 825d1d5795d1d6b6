/*
 * Holds a device's details as display strings for table output. Group makes a heading row that has
 * only a name, with every other field empty. The public constructor formats real device
 * identifiers.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CydaZo.View
{
    internal class PrintableDevice
    {
        private const string NoValue = "-";

        /// <summary>
        /// Uses empty strings rather than the "-" placeholder, so a group row shows blank cells.
        /// </summary>
        public static PrintableDevice Group(string name)
            => new PrintableDevice(name, "", "", "", "", "");

        private PrintableDevice(string name, string vid, string pid, string deviceInstanceId, string firmwareVersion, string connectionType)
        {
            Name = name;
            Vid = vid;
            Pid = pid;
            DeviceInstanceId = deviceInstanceId;
            FirmwareVersion = firmwareVersion;
            ConnectionType = connectionType;
        }

        /// <summary>
        /// Vendor and product ids become four-digit, zero-padded, uppercase hexadecimal, so a value
        /// of 0x1A prints as 001A. A null instance id or an unknown firmware version prints as "-".
        /// </summary>
        public PrintableDevice(string name, VendorId vid, ProductId pid, DeviceInstanceId deviceInstanceId, FirmwareVersion firmwareVersion, string connectionType)
        {
            Vid = vid.Value.ToString("X4");
            Pid = pid.Value.ToString("X4");
            DeviceInstanceId = deviceInstanceId.Value ?? NoValue;
            FirmwareVersion = firmwareVersion.IsUnknown ? NoValue : firmwareVersion.ToString();
            Name = name;
            ConnectionType = connectionType;
        }

        public string Name { get; }
        public string Vid { get; }
        public string Pid { get; }
        public string DeviceInstanceId { get; }
        public virtual string FirmwareVersion { get; }
        /// <summary>
        /// The only property that can change after construction, and only from inside this
        /// assembly.
        /// </summary>
        public string ConnectionType { get; internal set; }
    }
}
