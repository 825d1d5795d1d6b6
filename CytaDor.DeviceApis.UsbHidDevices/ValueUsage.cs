/*
 * Describes a HID value usage: report ID, single value or array, usage, absolute flag and byte
 * size, with From deriving all of these from native value caps.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

using static CytaDor.DeviceApis.UsbHidDevices.NativeMethods;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class ValueUsage
    {
        public ValueUsage(byte reportId, UsageType usageType, Usage usage, bool isAbsolute, int valueBytes)
        {
            ReportId = reportId;
            UsageType = usageType;
            Usage = usage;
            IsAbsolute = isAbsolute;
            ValueBytes = valueBytes;
        }

        internal static ValueUsage From(HIDP_VALUE_CAPS valueCaps)
        {
            // Total bits are ReportCount times BitSize, rounded up to whole bytes: 3 reports of 12
            // bits give 36 bits, 4 full bytes plus 1 for the remainder, so 5.
            var valueBytesCount = (valueCaps.ReportCount * valueCaps.BitSize) / 8;
            if ((valueCaps.ReportCount * valueCaps.BitSize) % 8 != 0)
            {
                valueBytesCount++;
            }

            return new ValueUsage(
                valueCaps.ReportID,
                valueCaps.ReportCount > 1 ? UsageType.UsageValueArray : UsageType.UsageValue,
                    Usage.Get(valueCaps.UsagePage, valueCaps.NotRange.Usage),
                valueCaps.IsAbsolute,
                valueBytesCount);
        }

        public byte ReportId { get; }

        public UsageType UsageType { get; }

        public Usage Usage { get; }

        public bool IsAbsolute { get; }

        public int ValueBytes { get; }
    }
}
