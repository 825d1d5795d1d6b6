/*
 * Groups HID capabilities by report ID into report descriptors of one report type, then answers
 * lookups over them. The two AddCapabilities overloads take native value and button capability
 * arrays and route each entry to the descriptor for its report ID. Later entries with the same ID
 * join that same descriptor. A button range is expanded into one one-bit capability per usage.
 * Lookups by ID or usage throw HidReportDescriptorException when nothing matches. Enumeration and
 * the switch queries yield empty results instead.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.WinApi;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    public class ReportDescriptorCollection : IReportDescriptorCollection
    {
        /// <summary>
        /// Shared instance of a separate empty implementation.
        /// </summary>
        public static IReportDescriptorCollection Empty { get; } = new EmptyReportDescriptorCollection();

        private readonly ReportType reportType;
        /// <summary>
        /// Maps each report ID to a single descriptor; GetOrAdd creates it when an ID is first
        /// seen.
        /// </summary>
        private readonly ConcurrentDictionary<ReportId, ReportDescriptor> reports = new ConcurrentDictionary<ReportId, ReportDescriptor>();

        public ReportDescriptorCollection(ReportType reportType)
        {
            this.reportType = reportType;
        }

        public int Count => reports.Count;

        public IEnumerator<ReportDescriptor> GetEnumerator()
        {
            return reports.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void AddCapabilities(NativeMethods.HIDP_VALUE_CAPS[] capabilities)
        {
            foreach (NativeMethods.HIDP_VALUE_CAPS c in capabilities)
            {
                var reportId = new ReportId(c.ReportID);
                var reportDescriptor = reports.GetOrAdd(reportId, id => new ReportDescriptor(id, reportType));
                reportDescriptor.Add(Capability.From(c));
            }
        }

        internal void AddCapabilities(NativeMethods.HIDP_BUTTON_CAPS[] capabilities)
        {
            // Buttons are added in ascending NotRange.DataIndex order.
            foreach (NativeMethods.HIDP_BUTTON_CAPS c in capabilities.OrderBy(c => c.NotRange.DataIndex))
            {
                var reportId = new ReportId(c.ReportID);
                var reportDescriptor = reports.GetOrAdd(reportId, id => new ReportDescriptor(id, reportType));
                if (!c.IsRange)
                {
                    reportDescriptor.Add(Capability.From(c));
                }
                else
                {
                    // The range is inclusive: UsageMin 1 and UsageMax 3 yield three one-bit
                    // capabilities, for usages 1, 2 and 3.
                    for (int usageId = c.Range.UsageMin; usageId <= c.Range.UsageMax; usageId++)
                    {
                        reportDescriptor.Add(
                            new Capability(
                                new ReportId(c.ReportID),
                                Usage.Get(c.UsagePage, (ushort)usageId),
                                c.IsAbsolute,
                                1,
                                DataSize.OneBit));
                    }
                }
            }
        }
        public IEnumerable<ReportDescriptor> GetReportsWithUsage(Usage usage)
        {
            return reports.Values.Where(descriptor => descriptor.HasUsage(usage));
        }

        public ReportDescriptor GetReportWithUsage(Usage usage)
        {
            // With several matches this returns whichever the dictionary enumerates first, and
            // that order is not defined.
            ReportDescriptor firstOrDefault = GetReportsWithUsage(usage).FirstOrDefault();
            if (firstOrDefault == null) throw HidReportDescriptorException.UnsupportedUsage(usage);
            return firstOrDefault;
        }

        public ReportDescriptor Get(ReportId reportId)
        {
            // Unknown IDs throw instead of returning null.
            if (!reports.TryGetValue(reportId, out var descriptor))
                throw HidReportDescriptorException.InvalidReportId(reportId);
            return descriptor;
        }

        public IEnumerable<Capability> GetSwitchItems()
        {
            return reports.Values.SelectMany(r => r.GetSwitchItems());
        }

        /// <summary>
        /// True if any report has a switch item; false when the collection is empty.
        /// </summary>
        public bool HasSwitchItems()
        {
            return reports.Values.Any(r => r.HasSwitchItems());
        }
    }
}
