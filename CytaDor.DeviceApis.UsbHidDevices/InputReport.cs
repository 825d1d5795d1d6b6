using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices {
    public class InputReport : Report, IInputReport {

        internal InputReport(ReportId reportId, int reportLength, Descriptors.NativeHidData nativeHidData, Descriptors.ReportDescriptor descriptor) : base(reportId, reportLength, nativeHidData, descriptor) {
        }

        internal InputReport(ReportId reportId, byte[] reportData, Descriptors.NativeHidData nativeHidData,
            Descriptors.ReportDescriptor descriptor) : base(reportId, reportData, nativeHidData, descriptor) {
        }

        protected override ushort ButtonCaps => _nativeHidData.Capabilities.NumberInputButtonCaps;

        /// <summary>
        /// Gets The native report type for this report type as defined in the Windows HID API.
        /// </summary>
        internal override NativeMethods.HIDP_REPORT_TYPE NativeReportType => NativeMethods.HIDP_REPORT_TYPE.HidP_Input;

        /// <summary>
        /// Retrieves an enumerable of Usages that represent switches that are on.
        /// </summary>
        public IReadOnlyList<Usage> GetSwitchesThatAreOn() {
            // Reports without switch items return an empty list without calling into the HID API.
            if (!Descriptor.HasSwitchItems()) {
                return new Usage[0];
            }
            // Capacity is one slot per bit of the report, which bounds how many usages can be set.
            // usageLength goes in as that capacity and comes back as the number of usages actually set.
            NativeMethods.USAGE_AND_PAGE[] usages = new NativeMethods.USAGE_AND_PAGE[_reportBuffer.Length * 8];
            int usageLength = usages.Length;

            int result = NativeMethods.HidP_GetUsagesEx(
                NativeMethods.HIDP_REPORT_TYPE.HidP_Input,
                0,
                usages,
                ref usageLength,
                _nativeHidData.PreparsedTlcData,
                _reportBuffer,
                _reportBuffer.Length);

            if (result != NativeMethods.HIDP_STATUS_SUCCESS)
                throw new HidReportException($"Could not retrieve usages set to ON from report: {result}");

            // Take drops the unused trailing slots, so only the usages reported as on are
            // returned.
            return usages.Take(usageLength).Select(usage => Usage.Get(usage.usagePage,
                usage.usage)).ToArray();
        }

        /// <summary>
        /// Lazy: data is read from the report buffer when enumerated, not when this is called.
        /// </summary>
        internal IEnumerable<DataItem> GetDataItems() {
            if (!Descriptor.HasDataItems()) {
                yield break;
            }

            foreach (var dataItem in Descriptor.GetDataItems()) {
                var data = GetData(dataItem.Usage);
                yield return new DataItem(dataItem.Usage, data);
            }
        }
    }
}
