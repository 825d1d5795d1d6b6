/*
 * Collects the capabilities of one report, named by ID and type, and answers layout and usage
 * questions about it. Capabilities keep the order they were added in, and their sizes add up to
 * the report size that fixes the buffer length. Usage lookups return the first match or throw, and
 * capabilities split into one-bit switch items and wider data items.
 */
namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    using System.Collections.Generic;
    using System.Linq;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class ReportDescriptor
    {
        private readonly List<Capability> _capabilities = new List<Capability>();

        public ReportDescriptor(ReportId reportId, ReportType reportType)
        {
            ReportId = reportId;
            ReportType = reportType;
        }

        public ReportId ReportId { get; }

        public ReportType ReportType { get; }

        public IReadOnlyCollection<Capability> Capabilities => _capabilities;

        /// <summary>
        /// Starts from DataSize.Zero, so an empty report has size zero; two 8-bit values plus eight
        /// 1-bit buttons give 24 bits.
        /// </summary>
        public DataSize Size => _capabilities.Aggregate(DataSize.Zero, (sum, current) => sum + current.Size);

        internal void Add(Capability capability)
        {
            _capabilities.Add(capability);
        }

        /// <summary>
        /// The length is DataSize.TotalBytes of the summed size.
        /// </summary>
        internal byte[] CreateReportBuffer() => new byte[Size.TotalBytes];

        internal bool HasUsage(Usage usage) =>
            _capabilities.Any(capability => capability.Usage == usage);

        internal Capability GetCapability(Usage usage)
        {
            // With duplicate usages, only the capability added first is found.
            Capability match = _capabilities.FirstOrDefault(capability => capability.Usage == usage);

            if (match == null)
            {
                throw HidReportDescriptorException.UnsupportedUsage(usage);
            }

            return match;
        }

        internal bool IsAbsolute(Usage usage) =>
            GetCapability(usage).IsAbsolute;

        internal bool IsSwitch(Usage usage) =>
            GetCapability(usage).IsSwitch;

        /// <summary>
        /// A capability with a report size under one bit is in neither the switch group nor the
        /// data group.
        /// </summary>
        internal bool HasSwitchItems() => _capabilities.Any(c => c.ReportSize == DataSize.OneBit);

        internal bool HasDataItems() => _capabilities.Any(c => c.ReportSize > DataSize.OneBit);

        internal IEnumerable<Capability> GetSwitchItems() => _capabilities.Where(c => c.ReportSize == DataSize.OneBit);

        internal IEnumerable<Capability> GetDataItems() => _capabilities.Where(c => c.ReportSize > DataSize.OneBit);
    }
}
