/*
 * Reads a device's HID descriptors through the Windows HID API: it opens a handle to the device
 * path, fetches the preparsed data and top-level capabilities, then queries value and button
 * capabilities for each of the input, output and feature report types and groups them into report
 * collections. The handle is closed when GetDescriptors returns, while the preparsed data passes
 * into the returned HidDescriptor, which frees it on Dispose. A missing device surfaces as
 * DeviceDisconnectedException; other failures to get preparsed data or capabilities throw
 * HidReportDescriptorException.
 */
using System;
using System.Runtime.InteropServices;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    public class HidDescriptorService : IHidDescriptorService
    {
        public HidDescriptor GetDescriptors(DevicePath devicePath)
        {
            // Disposed when this method returns; the capability queries below work from the
            // preparsed data, not from the handle.
            using var handle = devicePath.CreateHandle();

            var nativeHidData = GetNativeHidData(handle);

            var inputReports = GetReports(
                nativeHidData,
                c => c.NumberInputValueCaps,
                c => c.NumberInputButtonCaps,
                NativeMethods.HIDP_REPORT_TYPE.HidP_Input);

            var outputReports = GetReports(
                nativeHidData,
                c => c.NumberOutputValueCaps,
                c => c.NumberOutputButtonCaps,
                NativeMethods.HIDP_REPORT_TYPE.HidP_Output);

            var featureReports = GetReports(
                nativeHidData,
                c => c.NumberFeatureValueCaps,
                c => c.NumberFeatureButtonCaps,
                NativeMethods.HIDP_REPORT_TYPE.HidP_Feature);

            return new HidDescriptor(nativeHidData, inputReports, outputReports, featureReports);
        }

        private static NativeHidData GetNativeHidData(DeviceInterfaceHandle handle)
        {
            if (!NativeMethods.HidD_GetPreparsedData(handle.FileHandle, out var ppData))
            {
                // Maps a known error to a more specific exception before falling back to the
                // generic one.
                ThrowOnKnownWindowsErrors(Marshal.GetLastWin32Error());
                throw new HidReportDescriptorException("Could not get preparsed data for device");
            }

            if (!NativeMethods.HidP_GetCaps(ppData, out var caps))
            {
                // The error code is captured before freeing the preparsed data, since the free
                // call could overwrite the last Win32 error; freeing here releases data that no
                // NativeHidData will own.
                var lastWin32Error = Marshal.GetLastWin32Error();
                NativeMethods.HidD_FreePreparsedData(ppData);
                ThrowOnKnownWindowsErrors(lastWin32Error);
                throw new HidReportDescriptorException("Could not get device capabilities");
            }

            return new NativeHidData(ppData, caps);
        }

        /// <summary>
        /// Maps the native report type to the library's ReportType, then fills one collection with
        /// the value capabilities followed by the button capabilities, taking their counts from the
        /// top-level caps through the two selector delegates.
        /// </summary>
        private static IReportDescriptorCollection GetReports(
            NativeHidData nativeHidData,
            Func<NativeMethods.HIDP_CAPS, int> inputCaps,
            Func<NativeMethods.HIDP_CAPS, int> buttonCaps,
            NativeMethods.HIDP_REPORT_TYPE reportType)
        {
            ReportType descriptorReportType;
            switch (reportType)
            {
                case NativeMethods.HIDP_REPORT_TYPE.HidP_Input:
                    descriptorReportType = ReportType.InputReport;
                    break;
                case NativeMethods.HIDP_REPORT_TYPE.HidP_Output:
                    descriptorReportType = ReportType.OutputReport;
                    break;
                case NativeMethods.HIDP_REPORT_TYPE.HidP_Feature:
                    descriptorReportType = ReportType.FeatureReport;
                    break;
                default:
                    throw new InvalidOperationException($"Unknown Report Type <{reportType}>");
            }

            var reportDescriptorCollection = new ReportDescriptorCollection(descriptorReportType);

            reportDescriptorCollection.AddCapabilities(
                GetValueCapabilities(inputCaps(nativeHidData.Capabilities), nativeHidData.PreparsedTlcData, reportType)
            );

            reportDescriptorCollection.AddCapabilities(
                GetButtonCapabilities(buttonCaps(nativeHidData.Capabilities), nativeHidData.PreparsedTlcData, reportType)
            );

            return reportDescriptorCollection;
        }

        private static NativeMethods.HIDP_VALUE_CAPS[] GetValueCapabilities(int numberOfValues, IntPtr hPreparsedData, NativeMethods.HIDP_REPORT_TYPE reportType)
        {
            // A zero count skips the native call and yields an empty array.
            if (numberOfValues == 0)
            {
                return Array.Empty<NativeMethods.HIDP_VALUE_CAPS>();
            }

            var capabilities = new NativeMethods.HIDP_VALUE_CAPS[numberOfValues];
            var valCount = (short) numberOfValues;

            var statusCode = NativeMethods.HidP_GetValueCaps(reportType, capabilities, ref valCount, hPreparsedData);
            // A failing status yields an empty array rather than an exception, so this report type
            // simply ends up with no value capabilities.
            if (statusCode != NativeConstants.HIDP_STATUS_SUCCESS)
            {
                return Array.Empty<NativeMethods.HIDP_VALUE_CAPS>();
            }

            return capabilities;
        }

        private static NativeMethods.HIDP_BUTTON_CAPS[] GetButtonCapabilities(int numberOfValues, IntPtr hPreparsedData, NativeMethods.HIDP_REPORT_TYPE reportType)
        {
            if (numberOfValues == 0)
            {
                return Array.Empty<NativeMethods.HIDP_BUTTON_CAPS>();
            }

            var capabilities = new NativeMethods.HIDP_BUTTON_CAPS[numberOfValues];
            var valCount = (short) numberOfValues;

            var statusCode =
                NativeMethods.HidP_GetButtonCaps(reportType, capabilities, ref valCount, hPreparsedData);

            // Same handling as for value capabilities: on failure the collection gets no button
            // capabilities.
            if (statusCode != NativeConstants.HIDP_STATUS_SUCCESS)
            {
                return Array.Empty<NativeMethods.HIDP_BUTTON_CAPS>();
            }

            return capabilities;
        }

        private static void ThrowOnKnownWindowsErrors(int win32Error)
        {
            // Only file-not-found is translated, into a disconnected-device exception; any other
            // code returns so the caller throws its own exception.
            if (win32Error == NativeConstants.ERROR_FILE_NOT_FOUND)
            {
                throw new DeviceDisconnectedException();
            }
        }
    }
}
