using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Represents a report to be sent to or recieved from an usb hid device.
    /// Holds a buffer for writing and reading data.
    /// </summary>
    public abstract class Report : IReport
    {
        internal readonly NativeHidData _nativeHidData;
        protected readonly byte[] _reportBuffer;

        /// <summary>
        /// Gets the type of hid report.
        /// </summary>
        internal abstract NativeMethods.HIDP_REPORT_TYPE NativeReportType { get; }

        /// <summary>
        /// Gets the info holder for INPUT_BUTTON caps from the descriptor.
        /// </summary>
        protected abstract ushort ButtonCaps { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Report"/> class.
        /// </summary>
        /// <param name="reportId">The report's id.</param>
        /// <param name="reportLength">The report's length in bytes.</param>
        /// <param name="nativeHidData">The <see cref="NativeHidData"/> used for the underlying translations.</param>
        /// <param name="descriptor">The <see cref="ReportDescriptor"/> for this report.</param>
        private protected Report(ReportId reportId, int reportLength, NativeHidData nativeHidData, ReportDescriptor descriptor) :
            this(reportId, new byte[reportLength], nativeHidData, descriptor)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Report"/> class.
        /// </summary>
        /// <param name="reportId">The report's id.</param>
        /// <param name="reportData">The data for this report. Has to have the right size as set in the <paramref name="descriptor"/>.</param>
        /// <param name="nativeHidData">The <see cref="NativeHidData"/> used for the underlying translations.</param>
        /// <param name="descriptor">The <see cref="ReportDescriptor"/> for this report.</param>
        private protected Report(ReportId reportId, byte[] reportData, NativeHidData nativeHidData, ReportDescriptor descriptor)
        {
            ReportId = reportId;
            _reportBuffer = reportData;
            // Byte 0 always carries the report id, so reportData needs at least one byte. The
            // array is stored as given, so writes through RawData change this report.
            _reportBuffer[0] = reportId.Value;
            _nativeHidData = nativeHidData;
            Descriptor = descriptor;
        }

        /// <summary>
        /// Gets the report id .
        /// </summary>
        public ReportId ReportId { get; }

        /// <inheritdoc/>
        public ReportDescriptor Descriptor { get; }

        /// <summary>
        /// Gets the underlying byte buffercontaining the report data/capabilities.
        /// Includes the report ID at index 0.
        /// </summary>
        public byte[] RawData => _reportBuffer;

        /// <inheritdoc/>
        public byte[] GetData(Usage usage)
        {
            Capability capability = Descriptor.GetCapability(usage);
            return GetItemData(usage, capability);
        }

        /// <summary>
        /// Reads a value array for one usage into a new buffer sized from the capability, e.g. a
        /// capability of 4 bytes yields a 4-byte array.
        /// </summary>
        private byte[] GetItemData(Usage usage, Capability capability)
        {
            byte[] data = new byte[capability.Size.TotalBytes];
            var result = NativeMethods.HidP_GetUsageValueArray(NativeReportType, (ushort)usage.UsagePage.Id, 0, (ushort)usage.Id,
                data, (short)data.Length, _nativeHidData.PreparsedTlcData, _reportBuffer, _reportBuffer.Length);

            // Any status other than success throws, so callers never get a partly filled buffer.
            if (result != NativeMethods.HIDP_STATUS_SUCCESS)
            {
                throw new HidReportException("Could not read data from HID report");
            }

            return data;
        }

        /// <inheritdoc/>
        public bool IsSet(Usage usage)
        {
            bool isSet = false;
            // length goes in as the capacity of onUsages and comes back as the number of usages
            // the call reported as on.
            int length = ButtonCaps;
            NativeMethods.USAGE_AND_PAGE[] onUsages = new NativeMethods.USAGE_AND_PAGE[ButtonCaps];
            var result = NativeMethods.HidP_GetUsagesEx(NativeReportType, 0, onUsages, ref length, _nativeHidData.PreparsedTlcData,
                _reportBuffer, _reportBuffer.Length);
            if (result != NativeMethods.HIDP_STATUS_SUCCESS && length > onUsages.Length)
            {
                // length now holds the size needed for all on usages, so read again with that size.
                onUsages = new NativeMethods.USAGE_AND_PAGE[length];
                result = NativeMethods.HidP_GetUsagesEx(NativeReportType, 0, onUsages, ref length, _nativeHidData.PreparsedTlcData,
                    _reportBuffer, _reportBuffer.Length);
            }
            // Any other non-success status makes the result false instead of throwing.
            if (result == NativeMethods.HIDP_STATUS_SUCCESS)
            {
                // Only the first length entries were filled, so the loop stops there rather than
                // at the array size.
                for (var i = 0; i < length; i++)
                {
                    if (onUsages[i].usagePage == usage.UsagePage.Id && onUsages[i].usage == usage.Id)
                    {
                        isSet = true;
                        break;
                    }
                }
            }

            return isSet;
        }
    }
}
