using System;
using System.Collections.Concurrent;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Keeps the last report of each report id, so later changes build on the state already sent.
    /// </summary>
    internal class ReportCollection<TReport>
        where TReport : Report
    {
        private readonly ConcurrentDictionary<ReportId, TReport> reports = new ConcurrentDictionary<ReportId, TReport>();

        /// <summary>
        /// Stores the report under its id, replacing any earlier report with that id.
        /// </summary>
        public void Set(TReport report)
        {
            reports[report.ReportId] = report;
        }

        /// <summary>
        /// Returns the stored report for the id, creating and storing one first when there is none.
        /// </summary>
        public TReport GetOrAddReport(ReportId reportId, Func<TReport> createReport)
        {
            return reports.GetOrAdd(reportId, _ => createReport());
        }
    }
}
