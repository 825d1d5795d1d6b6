namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The three HID report kinds; the values 0, 1 and 2 are fixed by explicit and implicit
    /// numbering, so keep the member order.
    /// </summary>
    public enum ReportType
    {
        /// <summary>
        ///     The host software normally reads input data from input reports asynchronously, in portions that it can process.
        /// </summary>
        InputReport = 0,
        /// <summary>
        ///     The host software normally waits to send output data to the device until the data is ready to send.
        ///     The software expects to send a full report to the device, but it can send less than a full report.
        /// </summary>
        OutputReport,
        /// <summary>
        ///     Typically used to send infrequent output or input data, such as control information or configuration information, or to support data not formatted as HID collections.
        /// </summary>
        FeatureReport
    }
}
