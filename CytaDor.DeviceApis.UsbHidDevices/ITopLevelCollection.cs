/*
 * Contract for one HID top-level collection, identified by its device path and main usage page,
 * with explicit Open and Close and disposal. Input reaches subscribers through events: whole
 * reports, single switch or data usages, and button or value-array forms. Output and feature
 * traffic goes out as whole reports or by setting single usages; only the output methods have
 * task-returning variants.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface ITopLevelCollection: IDisposable
    {
        event EventHandler<InputReportEventArgs> InputReportReceived;
        event EventHandler<InputSwitchEventArgs> SwitchInputReceived;
        event EventHandler<InputDataEventArgs> DataInputReceived;

        /// <summary>
        /// The same switch and data input, with the usage's report id, absolute flag and size.
        /// </summary>
        event EventHandler<HidButtonInputEventArgs> ButtonInputReceived;
        event EventHandler<HidValueArrayInputEventArgs> ValueArrayInputReceived;

        DevicePath DevicePath { get; }
        UsagePage MainUsagePage { get; }

        HidDescriptor GetDescriptor();

        bool IsOpen { get; }
        void Open();
        void Close();

        void Send(OutputReport report);
        Task SendAsync(OutputReport report);
        void ToggleOutputSwitch(Usage usage);
        Task ToggleOutputSwitchAsync(Usage usage);
        void SetOutputSwitch(Usage usage, bool value);
        Task SetOutputSwitchAsync(Usage usage, bool value);
        void SetOutputData(Usage usage, byte[] value);
        Task SetOutputDataAsync(Usage usage, byte[] value);

        bool GetFeatureSwitch(Usage usage);
        void SetFeatureSwitch(Usage usage, bool value);
        void SetFeatureData(Usage usage, byte[] value);
        void SendFeatureReport(FeatureReport report);

        void SetInputSwitchInternalStateToOn(Usage usage);

         /// <summary>
         /// Takes the report id as a plain int, unlike the ReportId type that IReport exposes.
         /// </summary>
         FeatureReport GetFeatureReport(int reportId);
        
    }
}
