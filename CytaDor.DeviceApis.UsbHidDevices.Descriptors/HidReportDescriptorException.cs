/*
 * Exception for a report descriptor that lacks a requested report ID or usage; the two factories
 * put the offending value in the message.
 */
namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    using System;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class HidReportDescriptorException : Exception
    {
        public static HidReportDescriptorException InvalidReportId(ReportId reportId) =>
            new HidReportDescriptorException($"Invalid report ID {reportId}");

        /// <summary>
        /// ReportDescriptor.GetCapability throws this when none of its capabilities has the usage.
        /// </summary>
        public static HidReportDescriptorException UnsupportedUsage(Usage usage) =>
            new HidReportDescriptorException($"Unsupported usage {usage}");

        public HidReportDescriptorException(string message)
            : base(message)
        {

        }
    }
}
