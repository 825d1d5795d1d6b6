using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using SoftphoneAddRemoveExFeatureInterface;
using SoftphoneIntegrationPartInterface;
using SoftphoneSettingsInterface;
using SoftphoneSettingsInterface.Settings;

namespace SoftphoneHost
{
    /// <summary>
    /// Does the host's part for the softphone integration parts: composes every
    /// [Export(typeof(ISoftphoneIntegrationPart))] in a folder, reports their state changes and
    /// worker-thread exceptions, sets the softphone in focus, starts and stops them, and hands them
    /// attached and removed headsets. Parts with settings get the host's data folder, their settings
    /// are printed, and a boolean setting can be changed by name.
    /// </summary>
    public sealed class PluginHost : IDisposable
    {
        private readonly TextWriter output;
        private readonly CompositionContainer container;

        /// <summary>
        /// The host's data folder, where the parts keep their settings files.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Fenlario", "Direct");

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
                if (part is ISoftphoneSettings settings)
                {
                    Directory.CreateDirectory(dataFolder);
                    Call(part, "DataFolderPath", () => settings.DataFolderPath = dataFolder);
                    PrintSettings(part);
                }
            }
        }

        public IReadOnlyList<ISoftphoneIntegrationPart> Parts { get; }

        /// <summary>
        /// The softphone in focus is the first part whose softphone is installed, else the first part;
        /// it is set before Start and again once the parts have started.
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

            // Again once the parts have started: a part that shares the focus with its softphone
            // (029) pushes it only after Start.
            foreach (var part in Parts)
            {
                Call(part, "SoftphoneInFocus", () => part.SoftphoneInFocus = focusId);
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

        /// <summary>
        /// Changes the boolean setting of that name in every part that has it; a name that no part
        /// has is reported.
        /// </summary>
        public void ChangeSetting(string name, bool value)
        {
            var found = false;
            foreach (var part in Parts)
            {
                var settings = part as ISoftphoneSettings;
                var setting = settings?.Settings.SelectMany(g => g.Settings)
                    .FirstOrDefault(s => s.Value is BoolSettingValue && string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
                if (setting != null)
                {
                    found = true;
                    Call(part, "ChangeSetting", () => settings.ChangeSetting(setting.Id, new BoolSettingValue(value)));
                }
            }

            if (!found)
            {
                Print("No part has a setting named '{0}'.", name);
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
            else if (e.PropertyName == "Settings")
            {
                PrintSettings((ISoftphoneIntegrationPart)sender);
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

        private void PrintSettings(ISoftphoneIntegrationPart part)
        {
            Call(part, "Settings", () =>
            {
                foreach (var group in ((ISoftphoneSettings)part).Settings)
                {
                    foreach (var setting in group.Settings)
                    {
                        var value = setting.Value is BoolSettingValue boolValue ? (boolValue.Value ? "on" : "off") : setting.Value?.ToString();
                        Print("Part '{0}' setting '{1}' / '{2}': {3}", part.Name, group.Name, setting.Name, value);
                    }
                }
            });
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
