namespace CytaDor.DeviceApis.UsbHidDevices {
    public class FeatureReport : WritableReport {

        internal FeatureReport(ReportId reportId, int reportLength,
            Descriptors.NativeHidData nativeHidData, Descriptors.ReportDescriptor descriptor)
            : base(reportId, reportLength, nativeHidData, descriptor) {
        }

        internal FeatureReport(ReportId reportId, byte[] reportData, Descriptors.NativeHidData nativeHidData,
            Descriptors.ReportDescriptor descriptor) : base(reportId, reportData, nativeHidData, descriptor) {
        }

        /// <summary>
        /// Selects the feature button capability count from the device capabilities; input and
        /// output reports pick their own.
        /// </summary>
        protected override ushort ButtonCaps => _nativeHidData.Capabilities.NumberFeatureButtonCaps;

        /// <summary>
        /// Gets The native report type for this report type as defined in the Windows HID API.
        /// </summary>
        internal override NativeMethods.HIDP_REPORT_TYPE NativeReportType => NativeMethods.HIDP_REPORT_TYPE.HidP_Feature;

        /// <summary>
        /// Write the report to the HID device
        /// </summary>
        /// <param name="hidHandle">HID file handle</param>
        internal override void WriteTo(IHidDeviceHandle hidHandle) {
            // Sends the whole report buffer; a false return from the handle becomes a
            // HidReportException.
            if (!hidHandle.SetFeatureReport(_reportBuffer))
                throw new HidReportException("Could not write feature report");
        }

        internal void ReadFrom(IHidDeviceHandle deviceHandle) {
            // Overwrites the report buffer in place with the device's current feature report, so
            // earlier contents are lost.
            if (!deviceHandle.GetFeatureReport(_reportBuffer))
                throw new HidReportException("Could not retrieve feature report.");
        }
    }
}
