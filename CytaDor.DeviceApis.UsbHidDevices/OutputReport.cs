namespace CytaDor.DeviceApis.UsbHidDevices {
    public class OutputReport : WritableReport {

        /// <summary>
        /// Unlike input and feature reports, an output report is only built from a length, never
        /// from existing bytes.
        /// </summary>
        internal OutputReport(ReportId reportId, int reportLength, Descriptors.NativeHidData nativeHidData, Descriptors.ReportDescriptor descriptor)
            : base(reportId, reportLength, nativeHidData, descriptor) {
        }

        /// <summary>
        /// Uses the output button capability count.
        /// </summary>
        protected override ushort ButtonCaps => _nativeHidData.Capabilities.NumberOutputButtonCaps;

        /// <summary>
        /// Gets The native report type for this report type as defined in the Windows HID API.
        /// </summary>
        internal override NativeMethods.HIDP_REPORT_TYPE NativeReportType => NativeMethods.HIDP_REPORT_TYPE.HidP_Output;
    }
}
