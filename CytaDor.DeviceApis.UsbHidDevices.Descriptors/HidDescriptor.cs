/*
 * Holds a device's parsed HID capabilities together with its input, output and feature report
 * collections, and builds report objects from them. Report byte lengths come from the native
 * top-level capabilities, while each report's layout comes from the collection for the matching
 * report type. Every created report receives the same native data object that Dispose releases.
 */
using System;
using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    /// <summary>
    /// HID device descriptor.
    /// </summary>
    public sealed class HidDescriptor : IDisposable
    {
        private readonly NativeHidData nativeHidData;

        internal HidDescriptor(NativeHidData nativeHidData, IReportDescriptorCollection inputReports,
            IReportDescriptorCollection outputReports, IReportDescriptorCollection featureReports)
        {
            this.nativeHidData = nativeHidData;

            InputReports = inputReports;
            OutputReports = outputReports;
            FeatureReports = featureReports;
        }

        public IReportDescriptorCollection InputReports { get; }

        public IReportDescriptorCollection OutputReports { get; }

        public IReportDescriptorCollection FeatureReports { get; }

        /// <summary>
        /// Derived from the usage page in the native top-level capabilities, not from any single
        /// report.
        /// </summary>
        public UsagePage MainUsagePage => UsagePage.Get(
            nativeHidData.Capabilities.UsagePage
        );

        /// <summary>
        /// Lazily yields input, then output, then feature reports; nothing is read until the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<ReportDescriptor> GetAllReports()
        {
            foreach (var inputReport in InputReports)
            {
                yield return inputReport;
            }

            foreach (var outputReport in OutputReports)
            {
                yield return outputReport;
            }

            foreach (var featureReport in FeatureReports)
            {
                yield return featureReport;
            }
        }

        public IReportDescriptorCollection GetReports(ReportType reportType)
        {
            IReportDescriptorCollection reports;
            switch (reportType)
            {
                case ReportType.InputReport:
                    reports = InputReports;
                    break;
                case ReportType.OutputReport:
                    reports = OutputReports;
                    break;
                case ReportType.FeatureReport:
                    reports = FeatureReports;
                    break;
                default:
                    // Only the three known report types map to a collection; any other enum value
                    // throws.
                    throw new InvalidOperationException($"Unknown report type {reportType}");
            }

            return reports;
        }

        public void Dispose()
        {
            nativeHidData?.Dispose();
        }

        internal InputReport CreateInputReport(byte[] reportData)
        {
            // The first byte of the raw data is taken as the report ID, so an empty array throws
            // on the index, and an unknown ID throws from Get.
            var reportId = new ReportId(reportData[0]);
            var descriptor = InputReports.Get(reportId);

            return new InputReport(reportId, reportData, nativeHidData, descriptor);
        }

        internal OutputReport CreateOutputReport(ReportId reportId)
        {
            var descriptor = OutputReports.Get(reportId);

            // The buffer is sized from the device's declared output report length rather than from
            // the descriptor's own fields.
            return new OutputReport(reportId,
                nativeHidData.Capabilities.OutputReportByteLength,
                nativeHidData,
                descriptor);
        }

        internal FeatureReport CreateFeatureReport(ReportId reportId)
        {
            var descriptor = FeatureReports.Get(reportId);

            return new FeatureReport(reportId,
                nativeHidData.Capabilities.FeatureReportByteLength,
                nativeHidData,
                descriptor);
        }

        internal FeatureReport CreateFeatureReport(ReportId reportId, byte[] reportData)
        {
            var descriptor = FeatureReports.Get(reportId);

            return new FeatureReport(reportId,
                reportData,
                nativeHidData,
                descriptor);
        }

        internal DataSize GetMaxInputReportLength()
        {
            return DataSize.FromBytes(nativeHidData.Capabilities.InputReportByteLength);
        }

        internal bool HasInputReports()
        {
            // A declared input report length of zero is taken to mean the device sends no input
            // reports.
            return nativeHidData.Capabilities.InputReportByteLength != 0;
        }

        internal DataSize GetMaxReportLength()
        {
            // The largest of the three declared lengths; for example input 9, output 33 and
            // feature 65 bytes give 65 bytes, enough for a buffer used by any report type.
            return DataSize.FromBytes(Math.Max(
                nativeHidData.Capabilities.InputReportByteLength,
                Math.Max(nativeHidData.Capabilities.OutputReportByteLength,
                    nativeHidData.Capabilities.FeatureReportByteLength)
            ));
        }
    }
}
