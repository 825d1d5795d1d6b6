using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using SoftphoneAddRemoveExFeatureInterface;
using SoftphoneIntegrationPartInterface;

namespace SoftphoneHost
{
    /// <summary>
    /// Does the host's part for the softphone integration parts: composes every
    /// [Export(typeof(ISoftphoneIntegrationPart))] in a folder, reports their state changes and
    /// worker-thread exceptions, sets the softphone in focus, starts and stops them, and hands them
    /// attached and removed headsets.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        private readonly TextWriter output;
        private readonly CompositionContainer container;

        public PluginHost(string pluginFolder, TextWriter output)
        {
            this.output = output;
            container = new CompositionContainer(new DirectoryCatalog(pluginFolder));
            Parts = container.GetExportedValues<ISoftphoneIntegrationPart>().ToList();

            Print("Found {0} softphone integration part(s).", Parts.Count);
            foreach (var part in Parts)
            {
                Print("Part '{0}': softphone '{1}', installed: {2}", part.Name, part.SoftphoneName, part.IsSoftphoneInstalled);
                PrintState(part);
                part.PropertyChanged += OnPartPropertyChanged;
                part.ExceptionFromWorkerThread += OnExceptionFromWorkerThread;
            }
        }

        public IReadOnlyList<ISoftphoneIntegrationPart> Parts { get; }

        /// <summary>
        /// The softphone in focus is the first part whose softphone is installed, else the first part.
        /// </summary>
        public void Start()
        {
            var focused = Parts.FirstOrDefault(p => p.IsSoftphoneInstalled) ?? Parts.FirstOrDefault();
            var focusId = focused?.Id ?? Guid.Empty;
            if (focused != null)
            {
                Print("Softphone in focus: '{0}' ({1})", focused.SoftphoneName, focusId);
            }

            foreach (var part in Parts)
            {
                Call(part, "SoftphoneInFocus", () => part.SoftphoneInFocus = focusId);
                Call(part, "SetPresenceEnabled", () => part.SetPresenceEnabled = part.IsSetPresenceSupported);
                Call(part, "Start", part.Start);
                Print("Part '{0}' started: {1}", part.Name, part.IsStarted);
            }
        }

        public void Stop()
        {
            foreach (var part in Parts)
            {
                Call(part, "Stop", part.Stop);
                Print("Part '{0}' stopped.", part.Name);
            }
        }

        /// <summary>
        /// Hands an attached headset to every part: the paths of its HID interfaces, and the device
        /// itself to parts that take it.
        /// </summary>
        public void DeviceAdded(UsbHidDeviceInfo device)
        {
            Print("Headset attached: {0}", device.Name);
            var paths = DevicePaths(device);
            foreach (var part in Parts)
            {
                Call(part, "DeviceAdded", () => part.DeviceAdded(paths));
                if (part is ISoftphoneAddRemoveExFeatureInterface exPart)
                {
                    Call(part, "DeviceAdded", () => exPart.DeviceAdded(device));
                }
            }
        }

        public void DeviceRemoved(UsbHidDeviceInfo device)
        {
            Print("Headset removed: {0}", device.Name);
            var paths = DevicePaths(device);
            foreach (var part in Parts)
            {
                Call(part, "DeviceRemoved", () => part.DeviceRemoved(paths));
                if (part is ISoftphoneAddRemoveExFeatureInterface exPart)
                {
                    Call(part, "DeviceRemoved", () => exPart.DeviceRemoved(device));
                }
            }
        }

        public void Dispose()
        {
            foreach (var part in Parts)
            {
                part.PropertyChanged -= OnPartPropertyChanged;
                part.ExceptionFromWorkerThread -= OnExceptionFromWorkerThread;
            }

            container.Dispose();
        }

        private static List<string> DevicePaths(UsbHidDeviceInfo device)
        {
            return device.TopLevelCollections.Select(c => c.DevicePath.Value).ToList();
        }

        private void OnPartPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentIntegrationState")
            {
                PrintState((ISoftphoneIntegrationPart)sender);
            }
        }

        private void OnExceptionFromWorkerThread(ISoftphoneIntegrationPart sender, Exception exception)
        {
            Print("Part '{0}' worker thread exception: {1}", sender.Name, exception);
        }

        private void PrintState(ISoftphoneIntegrationPart part)
        {
            var state = part.CurrentIntegrationState;
            Print("Part '{0}' state: {1}{2}", part.Name, state.Connected ? "connected" : "disconnected",
                string.IsNullOrEmpty(state.Information) ? string.Empty : " (" + state.Information + ")");
        }

        /// <summary>
        /// One failing part does not keep the others from being driven; its exception is printed.
        /// </summary>
        private void Call(ISoftphoneIntegrationPart part, string what, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Print("Part '{0}' {1} failed: {2}", part.Name, what, ex);
            }
        }

        private void Print(string format, params object[] args)
        {
            lock (output)
            {
                output.WriteLine("{0:HH:mm:ss.fff} {1}", DateTime.Now, string.Format(format, args));
            }
        }
    }
}
