/*
 * Opens a HID top-level collection, reads its input reports, and writes output and feature reports
 * to it. Open loads the descriptor, builds a switch tracker if input reports have switch items,
 * creates the device handle and starts a background read loop. The loop parses each input report
 * under a lock and raises events for the raw report, for switch transitions reported by the
 * tracker, and for data items. Output reports are cached per report id, so switch changes build on
 * earlier ones. Writes run with a one-minute limit, and a disconnected device is turned into
 * DeviceRemovedException. Every public device operation needs Open to have been called first, and
 * Close releases the handle and descriptor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;
using CytaDor.DeviceApis.UsbDeviceInformation;

using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Enables communication with a device's top level USB hid collection.
    /// Timeouts are used for writing report requests, since Windows has been
    /// observed to stop executing write calls unexpectedly.
    /// </summary>
    public sealed class TopLevelCollection : ITopLevelCollection, IDisposable
    {
        /// <summary>
        /// Shared by the sync and async write paths; when it expires, a WriteReportTimeoutException
        /// carrying this value is thrown.
        /// </summary>
        private static readonly TimeSpan WriteTimeout = TimeSpan.FromMinutes(1);

        // HRESULT of ERROR_DEVICE_NOT_CONNECTED (0x8007048F).
        private const int HResultDeviceNotConnected = -2147023729;

        // HRESULT of ERROR_NO_SUCH_DEVICE (0x800701B1).
        private const int HResultNoSuchDevice = -2147024463;

        /// <summary>
        /// Held while one input report is parsed and its events are raised, so handlers for two
        /// reports never interleave on this instance.
        /// </summary>
        private readonly object hidInputLockObject;
        private ILogger log;
        /// <summary>
        /// Output reports reused by report id through GetOrAddReport, so a write for one switch
        /// also resends the last state of the other items in that report.
        /// </summary>
        private readonly ReportCollection<OutputReport> outputReports;

        /// <summary>
        /// Set when a read or write sees the device disconnected. Nothing in this class clears it,
        /// so afterwards every AssertDeviceIsOpen call throws DeviceRemovedException and the read
        /// loop stops.
        /// </summary>
        private bool disconnected;

        /// <summary>
        /// Loaded lazily by GetDescriptor. Close disposes it and sets it to null, so the next Open
        /// loads it again.
        /// </summary>
        private HidDescriptor hidDescriptor;
        /// <summary>
        /// Created only in Open, and only when input reports have switch items; otherwise it stays
        /// null.
        /// </summary>
        private SwitchItemTracker switchItemTracker;
        /// <summary>
        /// A non-null handle is what IsOpen means. Close sets it to null, which also ends the read
        /// loop at its next condition check.
        /// </summary>
        private IHidDeviceHandle hidHandle;

        /// <summary>
        /// Initializes a new instance of the <see cref="TopLevelCollection"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="mainUsagePage">The main usage page for this collection.</param>
        /// <param name="devicePath">The path to this hid device.</param>
        public TopLevelCollection(ILogger logger, UsagePage mainUsagePage, DevicePath devicePath)
        {
            // Touches no device; nothing is read or opened until GetDescriptor or Open.
            log = logger;
            hidInputLockObject = new object();
            outputReports = new ReportCollection<OutputReport>();

            DevicePath = devicePath;
            // An initial value only; Open replaces it with the main usage page from the
            // descriptor.
            MainUsagePage = mainUsagePage;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TopLevelCollection"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        /// <param name="devIfInfo">USB HID device inteface info.</param>
        public TopLevelCollection(ILogger logger, UsbHidDeviceInterfaceInfo devIfInfo) :
            this(logger, devIfInfo.MainUsagePage, devIfInfo.DevicePath)
        {
        }

        /// <inheritdoc/>
        public event EventHandler<InputReportEventArgs> InputReportReceived;

        /// <inheritdoc/>
        public event EventHandler<InputSwitchEventArgs> SwitchInputReceived;

        /// <inheritdoc/>
        public event EventHandler<InputDataEventArgs> DataInputReceived;

        /// <inheritdoc/>
        public event EventHandler<HidButtonInputEventArgs> ButtonInputReceived;

        /// <inheritdoc/>
        public event EventHandler<HidValueArrayInputEventArgs> ValueArrayInputReceived;

        /// <inheritdoc/>
        public DevicePath DevicePath { get; }

        /// <inheritdoc/>
        public UsagePage MainUsagePage { get; private set; }

        /// <inheritdoc/>
        public HidDescriptor GetDescriptor()
        {
            // Works without Open. The loaded descriptor is cached until Close.
            if (hidDescriptor == null)
            {
                var service = new HidDescriptorService();
                hidDescriptor = service.GetDescriptors(DevicePath);
            }

            return hidDescriptor;
        }

        /// <inheritdoc/>
        public bool IsOpen => hidHandle != null;

        /// <inheritdoc/>
        public void Send(OutputReport report)
        {
            AssertDeviceIsOpen();
            // The report is stored before the write, so it stays cached even if the write throws.
            outputReports.Set(report);
            WriteReport(report);
        }

        /// <inheritdoc/>
        public Task SendAsync(OutputReport report)
        {
            AssertDeviceIsOpen();
            outputReports.Set(report);
            return WriteReportAsync(report);
        }

        /// <inheritdoc/>
        public void ToggleOutputSwitch(Usage usage)
        {
            AssertDeviceIsOpen();
            var outputReport = FindOutputReport(usage);
            // Flips the usage in the cached report and writes the whole report, so the other items
            // in that report keep their last values.
            outputReport.Toggle(usage);
            WriteReport(outputReport);
        }

        /// <inheritdoc/>
        public Task ToggleOutputSwitchAsync(Usage usage)
        {
            AssertDeviceIsOpen();
            var outputReport = FindOutputReport(usage);
            outputReport.Toggle(usage);
            return WriteReportAsync(outputReport);
        }

        /// <inheritdoc/>
        public void SetOutputSwitch(Usage usage, bool value)
        {
            AssertDeviceIsOpen();
            var outputReport = FindOutputReport(usage);
            SetOutputSwitchItem(outputReport, usage, value);
        }

        /// <inheritdoc/>
        public Task SetOutputSwitchAsync(Usage usage, bool value)
        {
            AssertDeviceIsOpen();
            var outputReport = FindOutputReport(usage);
            return SetOutputSwitchItemAsync(outputReport, usage, value);
        }

        /// <summary>
        /// Finds which report id carries the usage, then returns the cached report for that id or
        /// creates a new one from the descriptor.
        /// </summary>
        private OutputReport FindOutputReport(Usage usage)
        {
            AssertDeviceIsOpen();

            var itemInfo = hidDescriptor.OutputReports.GetReportWithUsage(usage);
            return outputReports.GetOrAddReport(itemInfo.ReportId, () => hidDescriptor.CreateOutputReport(itemInfo.ReportId));
        }

        private void SetOutputSwitchItem(OutputReport outputReport, Usage usage, bool value)
        {
            outputReport.Set(usage, value);
            WriteReport(outputReport);

            // For a non-absolute usage turned on, the cached bit is cleared after the write, so
            // the device gets one on pulse and a later write of this report does not repeat it.
            // For example, SetOutputSwitch(u, true) on a relative u writes 1 and then leaves 0
            // cached. Clearing it before the write would send 0.
            if (outputReport.Descriptor.IsAbsolute(usage) == false && value)
            {
                outputReport.Set(usage, false);
            }
        }

        private async Task SetOutputSwitchItemAsync(OutputReport outputReport, Usage usage, bool value)
        {
            outputReport.Set(usage, value);
            // Awaited before the bit is cleared, so the written report carries the on value.
            await WriteReportAsync(outputReport);

            if (outputReport.Descriptor.IsAbsolute(usage) == false && value)
            {
                outputReport.Set(usage, false);
            }
        }

        /// <inheritdoc/>
        public void SetOutputData(Usage usage, byte[] value)
        {
            AssertDeviceIsOpen();
            var info = hidDescriptor.OutputReports.GetReportWithUsage(usage);

            int bytesWritten = 0;
            // The buffer size fixes the chunk size. With an 8-byte buffer and a 20-byte value, the
            // loop copies 8, 8 and 4 bytes and writes three separate reports. An empty value
            // writes nothing.
            var tempValueArray = info.CreateReportBuffer();
            while (bytesWritten < value.Length)
            {
                var report = hidDescriptor.CreateOutputReport(info.ReportId);
                Array.Copy(value, bytesWritten, tempValueArray, 0, Math.Min(tempValueArray.Length, value.Length - bytesWritten));
                report.SetData(usage, tempValueArray);
                WriteReport(report);

                // Advances by the whole buffer length even after a short last chunk: 16 + 8 = 24,
                // which is past 20 and ends the loop.
                bytesWritten += tempValueArray.Length;
            }
        }

        /// <inheritdoc/>
        public async Task SetOutputDataAsync(Usage usage, byte[] value)
        {
            AssertDeviceIsOpen();
            var reportDescriptor = hidDescriptor.OutputReports.GetReportWithUsage(usage);

            int bytesWritten = 0;
            var tempValueArray = reportDescriptor.CreateReportBuffer();
            while (bytesWritten < value.Length)
            {
                var report = hidDescriptor.CreateOutputReport(reportDescriptor.ReportId);
                Array.Copy(value, bytesWritten, tempValueArray, 0, Math.Min(tempValueArray.Length, value.Length - bytesWritten));
                report.SetData(usage, tempValueArray);
                // Each chunk is awaited before the next one is built, so the reports reach the
                // device in order.
                await WriteReportAsync(report);

                bytesWritten += tempValueArray.Length;
            }
        }

        /// <inheritdoc/>
        public void SetFeatureData(Usage usage, byte[] value)
        {
            AssertDeviceIsOpen();
            var info = hidDescriptor.FeatureReports.GetReportWithUsage(usage);

            // Uses the same chunking as SetOutputData, but with feature reports and only
            // synchronously.
            var arrayIndex = 0;
            var data = info.CreateReportBuffer();
            while (arrayIndex < value.Length)
            {
                var report = hidDescriptor.CreateFeatureReport(info.ReportId);
                Array.Copy(value, arrayIndex, data, 0, Math.Min(data.Length, value.Length - arrayIndex));
                report.SetData(usage, data);
                WriteReport(report);

                arrayIndex += data.Length;
            }
        }

        /// <inheritdoc/>
        public void SendFeatureReport(FeatureReport report)
        {
            AssertDeviceIsOpen();

            // Goes through WriteReport for the timeout and disconnect handling. The report is not
            // cached.
            WriteReport(report);
        }

        /// <inheritdoc/>
        public FeatureReport GetFeatureReport(int reportId)
        {
            AssertDeviceIsOpen();
            // The cast keeps only the low byte of reportId, so 257 becomes report id 1.
            return GetFeatureReport(new ReportId((byte)reportId));
        }

        /// <inheritdoc/>
        public bool GetFeatureSwitch(Usage usage)
        {
            AssertDeviceIsOpen();
            var itemInfo = hidDescriptor.FeatureReports.GetReportWithUsage(usage);
            // Reads a fresh report from the device on each call instead of using any cached state.
            var report = GetFeatureReport(itemInfo.ReportId);
            return report.IsSet(usage);
        }

        /// <inheritdoc/>
        public void SetFeatureSwitch(Usage usage, bool value)
        {
            AssertDeviceIsOpen();
            var itemInfo = hidDescriptor.FeatureReports.GetReportWithUsage(usage);
            var report = GetFeatureReport(itemInfo.ReportId);
            // A read-modify-write, so the other items in the feature report keep the values the
            // device returned. The write calls report.WriteTo directly, without the WriteReport
            // timeout or exception mapping.
            report.Set(usage, value);
            report.WriteTo(hidHandle);
        }

        private FeatureReport GetFeatureReport(ReportId reportId)
        {
            // A new report on each call; feature reports are not cached.
            var report = hidDescriptor.CreateFeatureReport(reportId);
            report.ReadFrom(hidHandle);
            return report;
        }

        /// <inheritdoc/>
        public void SetInputSwitchInternalStateToOn(Usage usage)
        {
            AssertDeviceIsOpen();
            var buttonReport = hidDescriptor.InputReports.GetReportWithUsage(usage);
            // The tracker records the usage as on only if it is an absolute input switch. The next
            // input report that still has it on then does not list it as turned on.
            switchItemTracker.SetItemToOn(buttonReport.ReportId, usage);
        }

        /// <inheritdoc/>
        public void Open()
        {
            // Calling Open while a handle exists does nothing.
            if (IsOpen)
            {
                return;
            }

            // The descriptor and tracker are set up before the handle and the read loop, so the
            // first parsed report finds them in place.
            var descriptor = GetDescriptor();
            MainUsagePage = descriptor.MainUsagePage;
            if (descriptor.InputReports.HasSwitchItems())
            {
                switchItemTracker = SetupInputButtons(descriptor);
            }

            hidHandle = HidDeviceHandle.Create(this);

            if (descriptor.HasInputReports())
            {
                // The task is not kept. BeginAsyncRead catches its own exceptions, so a failing
                // loop only logs and ends.
                Task.Factory.StartNew(() => BeginAsyncRead(),
                    CancellationToken.None,
                    TaskCreationOptions.LongRunning,
                    TaskScheduler.Default);
            }
        }

        private static SwitchItemTracker SetupInputButtons(HidDescriptor descriptor)
        {
            // Takes a snapshot of the input switch capabilities as an array.
            return new SwitchItemTracker(descriptor.InputReports.GetSwitchItems().ToArray());
        }

        /// <inheritdoc />
        public void Close()
        {
            // Nulling the handle makes IsOpen false, and nulling the descriptor makes
            // GetDescriptor reload it. A second call finds both null and does nothing.
            hidHandle?.Dispose();
            hidHandle = null;

            hidDescriptor?.Dispose();
            hidDescriptor = null;
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Dispose does only what Close does.
            Close();
        }

        private void WriteReport(WritableReport report)
        {
            AssertDeviceIsOpen();

            // Stays false if the time limit runs out, which leads to the timeout exception below.
            bool writeSucceeded = false;
            try
            {
                // Since HidD_SetOutputReport sometimes blocks forever, execute it in a different thread and
                // wait until it's either finished or timed out
                writeSucceeded = TimeLimitedExecutor.Execute(WriteTimeout, () =>
                {
                    report.WriteTo(hidHandle);
                });
            }
            catch (IOException e) when (e.HResult == HResultDeviceNotConnected)
            {
                // Only the not-connected HRESULT is mapped here. Any other exception, including an
                // IOException with another HRESULT, is logged and rethrown unchanged.
                disconnected = true;
                throw new DeviceRemovedException();
            }
            catch (Exception e)
            {
                log.LogError(e, "Failed to write HID report to device.");
                throw;
            }

            if (!writeSucceeded)
            {
                throw new WriteReportTimeoutException(WriteTimeout);
            }
        }

        private async Task WriteReportAsync(WritableReport report)
        {
            AssertDeviceIsOpen();
            // Cancels the write after WriteTimeout. The source is disposed once the write ends.
            using (var timeoutToken = new CancellationTokenSource(WriteTimeout))
            {
                try
                {
                    await report.WriteToAsync(hidHandle, timeoutToken.Token);
                }
                catch (IOException e) when (e.HResult == HResultDeviceNotConnected ||
                                            e.HResult == HResultNoSuchDevice)
                {
                    // Here both the not-connected and the no-such-device HRESULTs count as a
                    // removed device.
                    disconnected = true;
                    throw new DeviceRemovedException();
                }
                catch (OperationCanceledException)
                {
                    // A cancellation raised by the timeout token means a timeout. Any other
                    // cancellation is treated as the device going away.
                    if (timeoutToken.IsCancellationRequested)
                    {
                        throw new WriteReportTimeoutException(WriteTimeout);
                    }
                    else
                    {
                        throw new DeviceRemovedException();
                    }
                }
                catch (Exception e)
                {
                    log.LogError(e, "Failed to write HID report to device.");
                    throw;
                }
            }
        }

        private async Task BeginAsyncRead()
        {
            try
            {
                // Checked again before each read, so Close or a disconnect ends the loop after the
                // current read returns.
                while (hidHandle != null && !disconnected)
                {
                    // Read from the descriptor on each pass, so every read asks for the largest
                    // input report length.
                    var len = hidDescriptor.GetMaxInputReportLength().TotalBytes;
                    (await hidHandle.ReadInputReportAsync(len, CancellationToken.None)).WhenSome(ParseHidInputData);
                }
            }
            catch (TaskCanceledException)
            {
                // This is expected and will happen as the read is only cancelled along with the device handle, thus closing
            }
            catch (IOException e) when (e.HResult == HResultDeviceNotConnected)
            {
                // Marks the device as gone, so later calls throw DeviceRemovedException. The loop
                // is not restarted.
                disconnected = true;
                log.LogDebug(e, "Could not read from device, it has been disconnected.");
            }
            catch (Exception e)
            {
                // Any other error also ends the loop for good after it is logged.
                log.LogError(e, "Unexpected error while monitoring device presence. Ending read loop.");
            }
        }

        private void ParseHidInputData(byte[] report)
        {
            lock (hidInputLockObject)
            {
                // Exceptions from parsing and from event handlers are logged here instead of
                // ending the read loop. A handler that throws skips the remaining events for that
                // report.
                try
                {
                    var inputReport = hidDescriptor.CreateInputReport(report);

                    // Raise InputReportReceived
                    InputReportReceived?.Invoke(this, new InputReportEventArgs(inputReport));

                    // Raise SwitchInputReceived
                    ParseButtonInput(inputReport);

                    // Raise DataInputReceived
                    ParseValueInput(inputReport);
                }
                catch (Exception ex)
                {
                    log.LogError(ex, "Input report parsing failed");
                }
            }
        }

        private void ParseButtonInput(InputReport report)
        {
            // Reports without switch items never reach the tracker.
            if (!report.Descriptor.HasSwitchItems())
            {
                return;
            }

            // Tracking runs even with no subscribers, so the tracker's remembered state stays
            // current. The early return comes only after it.
            SwitchItemTransitions stateChanges = switchItemTracker.TrackSwitchTransitions(report);
            if (SwitchInputReceived == null && ButtonInputReceived == null)
            {
                return;
            }

            // All turned-on events are raised before any turned-off events from the same report.
            foreach (var usage in stateChanges.ItemsTurnedOn)
            {
                SwitchInputReceived?.Invoke(this, InputSwitchEventArgs.ItemTurnedOn(usage));
                ButtonInputReceived?.Invoke(this, CreateButtonInputEventArgs(report, usage, true));
            }

            foreach (var usage in stateChanges.ItemsTurnedOff)
            {
                SwitchInputReceived?.Invoke(this, InputSwitchEventArgs.ItemTurnedOff(usage));
                ButtonInputReceived?.Invoke(this, CreateButtonInputEventArgs(report, usage, false));
            }
        }

        private HidButtonInputEventArgs CreateButtonInputEventArgs(InputReport report, Usage usage, bool value)
        {
            // The capability supplies the report id and absolute flag carried in the event.
            var capability = report.Descriptor.GetCapability(usage);
            return new HidButtonInputEventArgs
            {
                MainUsagePage = MainUsagePage,
                UsageInfo = new ButtonUsage(capability.ReportId.Value, usage, capability.IsAbsolute),
                Value = value
            };
        }

        private void ParseValueInput(InputReport report)
        {
            // No data items are read when nobody listens.
            if (DataInputReceived == null && ValueArrayInputReceived == null)
            {
                return;
            }

            foreach (var dataItem in report.GetDataItems())
            {
                var ev = new InputDataEventArgs(dataItem.Usage, dataItem.Data);
                DataInputReceived?.Invoke(this, ev);
                ValueArrayInputReceived?.Invoke(this, CreateValueArrayInputEventArgs(report, dataItem));
            }
        }

        private HidValueArrayInputEventArgs CreateValueArrayInputEventArgs(InputReport report, DataItem dataItem)
        {
            // A capability with ReportCount above 1 is reported as UsageValueArray, so 4 gives an
            // array and 1 gives UsageValue.
            var capability = report.Descriptor.GetCapability(dataItem.Usage);
            return new HidValueArrayInputEventArgs
            {
                MainUsagePage = MainUsagePage,
                UsageInfo = new ValueUsage(capability.ReportId.Value,
                    capability.ReportCount > 1 ? UsageType.UsageValueArray : UsageType.UsageValue,
                    dataItem.Usage, capability.IsAbsolute, capability.Size.TotalBytes),
                Value = dataItem.Data
            };
        }

        private void AssertDeviceIsOpen()
        {
            // Checked first, so after a disconnect the caller gets DeviceRemovedException even if
            // the handle was also closed.
            if (disconnected)
            {
                throw new DeviceRemovedException();
            }

            if (!IsOpen)
            {
                throw new InvalidOperationException("Device has not been opened");
            }
        }
    }
}
