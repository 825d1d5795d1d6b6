/*
 * Stands in for a report type the device does not have: it holds zero reports, enumerates nothing
 * and has no switch items, and any lookup by report ID or single usage throws
 * HidReportDescriptorException instead of returning null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    /// <summary>
    /// An empty report collection.
    /// </summary>
    internal class EmptyReportDescriptorCollection : IReportDescriptorCollection
    {
        public int Count => 0;

        public ReportDescriptor Get(ReportId reportId)
        {
            // No report ID can match in an empty collection, so every lookup fails.
            throw HidReportDescriptorException.InvalidReportId(reportId);
        }

        public IEnumerable<Capability> GetSwitchItems()
        {
            return Array.Empty<Capability>();
        }

        public IEnumerator<ReportDescriptor> GetEnumerator()
        {
            return descriptors.GetEnumerator();
        }

        private readonly IReadOnlyCollection<ReportDescriptor> descriptors = Array.Empty<ReportDescriptor>();

        public IEnumerable<ReportDescriptor> GetReportsWithUsage(Usage usage)
        {
            return Enumerable.Empty<ReportDescriptor>();
        }

        public ReportDescriptor GetReportWithUsage(Usage usage)
        {
            // Unlike GetReportsWithUsage, which yields an empty sequence, this single-report
            // lookup throws.
            throw HidReportDescriptorException.UnsupportedUsage(usage);
        }

        public bool HasSwitchItems()
        {
            return false;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
