/*
 * Read-only set of report descriptors, looked up by report ID or usage, with queries over switch
 * items across all reports.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    public interface IReportDescriptorCollection : IReadOnlyCollection<ReportDescriptor>
    {
        ReportDescriptor Get(ReportId reportId);

        IEnumerable<Capability> GetSwitchItems();

        IEnumerable<ReportDescriptor> GetReportsWithUsage(Usage usage);

        ReportDescriptor GetReportWithUsage(Usage usage);

        bool HasSwitchItems();
    }
}
