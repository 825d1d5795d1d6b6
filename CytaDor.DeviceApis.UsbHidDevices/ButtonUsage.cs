/*
 * Holds a HID button usage (report ID, usage, absolute flag), built directly or from native button
 * caps plus one usage number, and compares itself against native usage-and-page input.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;


namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class ButtonUsage
    {
        public ButtonUsage(byte reportId, Usage usage, bool isAbsolute)
        {
            ReportId = reportId;
            Usage = usage;
            IsAbsolute = isAbsolute;
        }

        internal ButtonUsage(NativeMethods.HIDP_BUTTON_CAPS buttonCaps, ushort usage)
            : this(
                  buttonCaps.ReportID,
                  Usage.Get(buttonCaps.UsagePage, usage),
                  buttonCaps.IsAbsolute)
        {
        }

        public byte ReportId { get; }

        public Usage Usage { get; }

        public bool IsAbsolute { get; }

        /// <summary>
        /// Report ID, page ID and usage ID must all match; IsAbsolute is ignored.
        /// </summary>
        internal bool Matches(byte reportId, NativeMethods.USAGE_AND_PAGE usageAndPage)
            => ReportId == reportId && Usage.UsagePage.Id == usageAndPage.usagePage && Usage.Id == usageAndPage.usage;
    }
}
