using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The telephony devices' (049) calls on a top-level collection, which name a usage by its
    /// usage page id and usage id.
    /// </summary>
    public static class TopLevelCollectionExtensions
    {
        /// <summary>
        /// True when a report of the given type carries the usage as a control of the given type:
        /// a one-bit switch is a button, a wider field a value, several fields a value array.
        /// </summary>
        public static bool HasUsage(this ITopLevelCollection topLevelCollection, int usagePage, int usageId,
            UsageType usageType, ReportType reportType)
        {
            var usage = Usage.Get(usagePage, usageId);
            return topLevelCollection.GetDescriptor().GetReports(reportType)
                .SelectMany(report => report.Capabilities)
                .Any(capability => capability.Usage == usage && GetUsageType(capability) == usageType);
        }

        /// <summary>
        /// False when no report of the given type carries the usage.
        /// </summary>
        public static bool IsButtonUsageAbsolute(this ITopLevelCollection topLevelCollection, int usagePage,
            int usageId, ReportType reportType)
        {
            var usage = Usage.Get(usagePage, usageId);
            return topLevelCollection.GetDescriptor().GetReports(reportType).GetReportsWithUsage(usage)
                .Any(report => report.IsSwitch(usage) && report.IsAbsolute(usage));
        }

        public static void SetHidButtonOutput(this ITopLevelCollection topLevelCollection, int usagePage, int usageId,
            bool value)
        {
            topLevelCollection.SetOutputSwitch(Usage.Get(usagePage, usageId), value);
        }

        private static UsageType GetUsageType(Capability capability)
        {
            if (capability.IsSwitch)
            {
                return UsageType.UsageButton;
            }

            return capability.ReportCount > 1 ? UsageType.UsageValueArray : UsageType.UsageValue;
        }
    }
}
