/*
 * Runs the camera image updater engine on the simulated test headset. MakePackage turns an image
 * text into a package at version 1.9.0, and UpdateAsync opens the headset, builds the engine by
 * reflection, checks its preconditions, subscribes to the end report, starts the update and
 * returns that report within a timeout. One test expects version 1.9.0 afterwards, the other an
 * UpdateFailed end for an empty image.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.MxUvc;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The MxUvc engine (045) with the MxUvcFwuWrapper stand-in, on the simulated headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class MxUvcFirmwareUpdaterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "mxuvc-" + Guid.NewGuid().ToString("N"));

        public MxUvcFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A build vector for the test headset with its main image.
        /// </summary>
        private string MakePackage(string image)
        {
            // The package built from it lands beside it as camera.zip.
            var file = Path.Combine(folder, "camera.img");
            File.WriteAllText(file, image);
            return CsrSitelMxUvcTestSupport.MakePackage(file, "1.9.0");
        }

        private async Task<(FirmwareUpdateProgressStatus Status, string Message)> UpdateAsync(string package, TimeSpan timeout)
        {
            // All of these are disposed before the tests read the version, so that read opens its
            // own connection.
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.Uvc))
            using (var updater = CreateEngine<MxUvcFirmwareUpdater>((ILogger)NullLogger.Instance, device, package))
            {
                await updater.InitializeAsync();
                // An empty image passes this check too; it fails only once the update runs.
                Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());

                var end = EndOf(updater);
                await updater.StartUpdateAsync();
                return await Within(end, timeout);
            }
        }

        [Fact]
        public async Task Uploads_the_main_image_and_ends_after_the_reboot()
        {
            using (SimulateTestHeadset())
            {
                // The text carries version=1.9.0, matching the package version.
                var (status, message) = await UpdateAsync(MakePackage("MX camera image, version=1.9.0\n"), TimeSpan.FromSeconds(60));

                Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                Assert.Equal("1.9.0", await ReadFirmwareVersionAsync());
            }
        }

        [Fact]
        public async Task An_empty_image_fails_the_update()
        {
            using (SimulateTestHeadset())
            {
                // Up to 20 seconds for the failed end, against 60 for a full update.
                var (status, _) = await UpdateAsync(MakePackage(""), TimeSpan.FromSeconds(20));

                Assert.Equal(FirmwareUpdateProgressStatus.UpdateFailed, status);
            }
        }
    }
}
