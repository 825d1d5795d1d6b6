/*
 * Describes one field of a HID report: the report it belongs to, its usage, whether its values are
 * absolute, and how many values of what width it holds. The two factories build it from native
 * value and button capability structs, and a button always becomes one value of one bit.
 */
namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class Capability
    {
        public Capability(ReportId reportId, Usage usage, bool isAbsolute, int reportCount, DataSize reportSize)
        {
            ReportId = reportId;
            Usage = usage;
            IsAbsolute = isAbsolute;
            ReportCount = reportCount;
            ReportSize = reportSize;
        }

        internal static Capability From(NativeMethods.HIDP_VALUE_CAPS valueCaps) =>
            new Capability(new ReportId(valueCaps.ReportID), Usage.Get(valueCaps.UsagePage, valueCaps.NotRange.Usage), valueCaps.IsAbsolute, valueCaps.ReportCount, new DataSize(valueCaps.BitSize));

        internal static Capability From(NativeMethods.HIDP_BUTTON_CAPS buttonCaps) =>
            new Capability(new ReportId(buttonCaps.ReportID), Usage.Get(buttonCaps.UsagePage, buttonCaps.NotRange.Usage), buttonCaps.IsAbsolute, 1, DataSize.OneBit);

        public ReportId ReportId { get; }

        public Usage Usage { get; }

        public bool IsAbsolute { get; }

        public int ReportCount { get; }

        public DataSize ReportSize { get; }

        /// <summary>
        /// Field width is count times size, so 4 values of 8 bits give 32 bits.
        /// </summary>
        public DataSize Size => ReportCount * ReportSize;

        /// <summary>
        /// A one-bit field counts as an on/off switch, and so does every capability built from
        /// button caps.
        /// </summary>
        public bool IsSwitch => ReportSize == DataSize.OneBit;
    }
}
