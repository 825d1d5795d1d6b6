/*
 * Base for reports whose buffer is modified and then written to the device. Switch usages are set
 * or cleared and data usages are filled in the report buffer through the Windows HID parsing
 * functions using the preparsed data; WriteTo and WriteToAsync then send the whole buffer as an
 * output report.
 */
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public abstract class WritableReport : Report
    {
        /// <summary>
        /// Treated as success by Set when clearing a usage.
        /// </summary>
        private const int HidpStatusButtonNotPressed = unchecked((int) 0xC011000F);

        private protected WritableReport(ReportId reportId, int reportLength, NativeHidData nativeHidData,
            ReportDescriptor descriptor) : base(reportId, reportLength, nativeHidData, descriptor)
        { }

        private protected WritableReport(ReportId reportId, byte[] reportData, NativeHidData nativeHidData,
            ReportDescriptor descriptor) : base(reportId, reportData, nativeHidData, descriptor)
        { }

        public void Toggle(Usage usage)
        {
            if (!Descriptor.GetCapability(usage).IsSwitch)
            {
                throw new HidReportDescriptorException(
                    $"Only switch items can be toggled. The {usage} item is not a switch.");
            }

            // Reads the current state and writes the opposite, so toggling twice restores the
            // original value.
            var isSet = IsSet(usage);
            Set(usage, !isSet);
        }

        internal void SetData(Usage usage, byte[] data)
        {
            // Writes the bytes into the report buffer as the value array for this usage; any
            // status other than success throws HidReportException carrying the code.
            var statusCode = NativeMethods.HidP_SetUsageValueArray(
                NativeReportType,
                (ushort) usage.UsagePage.Id,
                0,
                (ushort) usage.Id,
                data,
                (short) data.Length,
                _nativeHidData.PreparsedTlcData,
                _reportBuffer,
                _reportBuffer.Length
            );

            if (statusCode != NativeConstants.HIDP_STATUS_SUCCESS)
            {
                throw new HidReportException($"Failed to set data in HID report. Error code {statusCode}");
            }
        }

        /// <summary>
        /// Sets or clears exactly one usage in the report buffer, hence a usage list length of 1,
        /// and reports the outcome as a bool instead of throwing.
        /// </summary>
        internal bool Set(Usage usage, bool set)
        {
            var usageLength = 1;
            var usageId = (ushort) usage.Id;

            int statusCode;
            if (set)
            {
                statusCode = NativeMethods.HidP_SetUsages(
                    NativeReportType,
                    (ushort) usage.UsagePage.Id,
                    0,
                    ref usageId,
                    ref usageLength,
                    _nativeHidData.PreparsedTlcData,
                    _reportBuffer,
                    _reportBuffer.Length
                );
            }
            else
            {
                statusCode = NativeMethods.HidP_UnsetUsages(
                    NativeReportType,
                    (ushort) usage.UsagePage.Id,
                    0,
                    ref usageId,
                    ref usageLength,
                    _nativeHidData.PreparsedTlcData,
                    _reportBuffer,
                    _reportBuffer.Length
                );
                // Clearing a usage that is already clear counts as success, so unsetting can be
                // repeated without failing.
                if (statusCode == HidpStatusButtonNotPressed)
                {
                    statusCode = NativeConstants.HIDP_STATUS_SUCCESS;
                }
            }

            return statusCode == NativeConstants.HIDP_STATUS_SUCCESS;
        }

        internal virtual void WriteTo(IHidDeviceHandle hidHandle)
        {
            // Virtual, so a derived report may override it; the base class sends the buffer as an
            // output report.
            hidHandle.WriteOutputReport(_reportBuffer);
        }

        internal virtual Task WriteToAsync(IHidDeviceHandle hidHandle, CancellationToken token)
        {
            return hidHandle.WriteOutputReportAsync(_reportBuffer, token);
        }
    }
}
