// Stand-in for PanaCastAPI.PanaCast of the vendor's PanaCastAPI.dll (the PanaCast camera SDK): the
// members that CytaDor.DeviceApis.PanaCast calls, acting on the PanaCast cameras of the headset
// simulator (the devices of vendor id 0x2F53 in its list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using HeadsetSimulation;

namespace PanaCastAPI
{
    public class PanaCast : IDisposable
    {
        private const int PanaCastVendorId = 0x2F53;

        /// <summary>
        /// Progress of a firmware update: the component being written and its percentage.
        /// </summary>
        public delegate void ProgressHandler(string updateComponent, int percent);

        private static readonly Regex VersionPattern = new Regex(@"\d+\.\d+\.\d+(\.\d+)?");

        // The camera settings, kept per serial number for the life of this instance.
        private readonly Dictionary<string, Dictionary<string, int>> settings = new Dictionary<string, Dictionary<string, int>>();
        private ProgressHandler progressHandler;
        private bool disposed;

        /// <summary>
        /// "&lt;type&gt;&lt;microphone disabled 0|1&gt;-&lt;version&gt;", as the camera reports it.
        /// </summary>
        public string GetFirmwareVersion(string serialNumber)
        {
            return "A0-" + FindCamera(serialNumber).FirmwareVersion;
        }

        /// <summary>
        /// The simulated cameras see nobody.
        /// </summary>
        public int GetPeopleCount(string serialNumber)
        {
            FindCamera(serialNumber);
            return 0;
        }

        /// <summary>
        /// The simulated cameras never stream.
        /// </summary>
        public bool IsCameraStreaming(string serialNumber)
        {
            FindCamera(serialNumber);
            return false;
        }

        public ManagedReadPropertyValue[] GetProperties(string serialNumber)
        {
            var values = SettingsOf(FindCamera(serialNumber).SerialNumber);
            return values.Select(v => new ManagedReadPropertyValue
            {
                guid = v.Key,
                currValueKey = v.Value,
                valueRange = SettingRanges[v.Key],
            }).ToArray();
        }

        public void SetProperties(string serialNumber, ManagedWritePropertyValue[] values)
        {
            var settingsOfCamera = SettingsOf(FindCamera(serialNumber).SerialNumber);
            foreach (var value in values)
            {
                if (!SettingRanges.TryGetValue(value.guid, out var range) || !range.Contains(value.value))
                {
                    throw new ArgumentException($"Invalid value {value.value} for property {value.guid}");
                }

                settingsOfCamera[value.guid] = value.value;
            }
        }

        public void SetProgressHandler(ProgressHandler handler)
        {
            progressHandler = handler;
        }

        /// <summary>
        /// Checks the image (it must exist and name a firmware version), writes it in steps that
        /// are reported to the progress handler, then the camera installs it and restarts: it is
        /// gone for a moment (the call returns once it has gone) and comes back with the
        /// image's version.
        /// </summary>
        public void UpdateFirmware(string serialNumber, string firmwareFile)
        {
            var camera = FindCamera(serialNumber);
            if (!File.Exists(firmwareFile))
            {
                throw new ImageFileNotFoundManagedException("Image file not found: " + firmwareFile);
            }

            var match = VersionPattern.Match(Encoding.ASCII.GetString(File.ReadAllBytes(firmwareFile)));
            if (!match.Success)
            {
                throw new InvalidImageFileManagedException("Invalid image file: " + firmwareFile);
            }

            foreach (var component in new[] { "sensor", "dsp" })
            {
                for (int percent = 0; percent <= 100; percent += 25)
                {
                    progressHandler?.Invoke(component, percent);
                    Thread.Sleep(20);
                }
            }

            if (!HeadsetSimulatorClient.InstallFirmware(camera.SerialNumber, match.Value))
            {
                throw new DeviceNotFoundManagedException("Device not found: " + serialNumber);
            }

            // The call returns once the camera has gone to restart with the new image.
            for (int waited = 0; waited < 5000 && HeadsetSimulatorClient.List().Any(d => d.SerialNumber == camera.SerialNumber); waited += 100)
            {
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            disposed = true;
        }

        private static readonly Dictionary<string, int[]> SettingRanges = new Dictionary<string, int[]>
        {
            { "{6A7E8D2B-0F4C-4E6B-9C1D-5A3B2E1F0A01}", new[] { 0, 1 } },          // auto framing off/on
            { "{6A7E8D2B-0F4C-4E6B-9C1D-5A3B2E1F0A02}", new[] { 0, 1, 2 } },       // field of view
        };

        private Dictionary<string, int> SettingsOf(string serialNumber)
        {
            if (!settings.TryGetValue(serialNumber, out var values))
            {
                values = SettingRanges.ToDictionary(r => r.Key, r => r.Value[0]);
                settings[serialNumber] = values;
            }

            return values;
        }

        private SimulatedDevice FindCamera(string serialNumber)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(PanaCast));
            }

            var camera = HeadsetSimulatorClient.List().FirstOrDefault(d =>
                d.VendorId == PanaCastVendorId && string.Equals(d.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
            return camera ?? throw new DeviceNotFoundManagedException("Device not found: " + serialNumber);
        }
    }
}
