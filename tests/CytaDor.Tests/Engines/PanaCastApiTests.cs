/*
 * Runs the camera API directly, without an updater engine, on a simulated camera. Each test starts
 * its own simulator, creates the API through its factory and writes images into a per-instance
 * temporary folder. The success test checks the version before and after UpdateFirmware, collects
 * progress percentages and waits for the camera's return; the other checks the exceptions for an
 * image without a version and for a missing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CytaDor.DeviceApis.PanaCast;
using PanaCastAPI;
using Xunit;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The PanaCast API (033) with the PanaCastAPI stand-in, on a camera of the headset simulator.
    /// </summary>
    [Collection("Headset simulator")]
    public class PanaCastApiTests : IDisposable
    {
        private const string Serial = "PC50A1B2C3";
        private readonly string folder = Path.Combine(Path.GetTempPath(), "panacast-" + Guid.NewGuid().ToString("N"));

        public PanaCastApiTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// 1.4.0 in this line is the version the first test expects before updating.
        /// </summary>
        private static SimulatedHeadsets SimulateCamera() =>
            new SimulatedHeadsets($"PanaCast 50, 0x2F53, 0x0B50, 0x0000, {Serial}, 1.4.0, usb, no");

        private string MakeImage(string text)
        {
            // Every call writes the same path, so a later image replaces an earlier one.
            var path = Path.Combine(folder, "panacast.img");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void Updates_the_camera_which_comes_back_with_the_version_of_the_image()
        {
            using (SimulateCamera())
            using (var factory = new PanaCastApiFactory())
            using (var api = factory.CreateApi())
            {
                Assert.Equal(new Version(1, 4, 0), api.GetFirmwareVersion(Serial).FirmwareVersion);
                Assert.False(api.IsCameraStreaming(Serial));

                var percents = new List<int>();
                api.SetProgressHandler((component, percent) => percents.Add(percent));
                // The version 1.5.2 in the image text is the one the camera reports afterwards.
                api.UpdateFirmware(Serial, MakeImage("PanaCast firmware image version 1.5.2"));
                // Cleared so that no further progress report adds to the list.
                api.SetProgressHandler(null);

                Assert.Contains(100, percents);
                Assert.True(api.WaitForDevice(Serial, TimeSpan.FromSeconds(15)));
                Assert.Equal(new Version(1, 5, 2), api.GetFirmwareVersion(Serial).FirmwareVersion);
            }
        }

        [Fact]
        public void An_image_without_a_version_is_refused_as_invalid()
        {
            using (SimulateCamera())
            using (var factory = new PanaCastApiFactory())
            using (var api = factory.CreateApi())
            {
                Assert.Throws<InvalidImageFileManagedException>(() => api.UpdateFirmware(Serial, MakeImage("garbage")));
                // missing.img is never written, which gives a not-found exception separate from
                // the unreadable-version one.
                Assert.Throws<ImageFileNotFoundManagedException>(() => api.UpdateFirmware(Serial, Path.Combine(folder, "missing.img")));
            }
        }
    }
}
