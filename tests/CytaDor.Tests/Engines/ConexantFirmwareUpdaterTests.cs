/*
 * Builds the Conexant updater through its factory and runs it on the simulated headset with a
 * generated image file, packed by the shared support helpers. One test writes a well-formed image
 * and expects the update to end and the headset to come back with the new version. The other
 * writes bytes without the image head and expects the precondition check to refuse the package
 * before any update starts. Images go to a per-instance temp folder removed in Dispose.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Conexant;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The Conexant engine, made by its factory, with the ConexantFwuWrapper stand-in on the
    /// simulated headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class ConexantFirmwareUpdaterTests : IDisposable
    {
        /// <summary>
        /// A new folder per test instance, made in the constructor and deleted with its contents in
        /// Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "conexant-" + Guid.NewGuid().ToString("N"));

        public ConexantFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// Both overloads write the same file name, so each test holds one image.
        /// </summary>
        private string MakeImage(byte[] content)
        {
            var path = Path.Combine(folder, "firmware.ptc");
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>
        /// "CNXT", the version, a zero byte, then the image data.
        /// </summary>
        private string MakeImage(string version)
        {
            var data = new byte[10000];
            // The fixed seed keeps the payload identical between runs.
            new Random(5).NextBytes(data);
            using (var image = new MemoryStream())
            {
                // For version 1.9.5 the head is "CNXT1.9.5" and a zero byte, ten bytes in all,
                // followed by the 10000 data bytes.
                var head = Encoding.ASCII.GetBytes("CNXT" + version + "\0");
                image.Write(head, 0, head.Length);
                image.Write(data, 0, data.Length);
                return MakeImage(image.ToArray());
            }
        }

        private static ConexantFirmwareUpdaterFactory CreateFactory()
        {
            // One API object is shared by the download handler factory and the file data handler.
            var api = new ConexantFwUpdateApi();
            return new ConexantFirmwareUpdaterFactory(NullLogger<IFirmwareUpdater>.Instance, new DownloadHandlerFactory(api), new FileDataHandler(api));
        }

        [Fact]
        public async Task Downloads_the_image_of_the_package_and_the_headset_returns_with_its_version()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.ConexantHid))
            using (var updater = CreateFactory().Create(device, MakePackage(MakeImage("1.9.5"), "1.9.5")))
            {
                // The factory's result is cast to IInitializable to initialize it before the
                // preconditions are read.
                await ((IInitializable)updater).InitializeAsync();
                Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                // Before the update, the engine reports the version the headset started with.
                Assert.Equal(OriginalVersion, updater.DeviceFirmwareVersion.ToString());

                var end = EndOf(updater);
                await updater.StartUpdateAsync();

                var (status, message) = await Within(end, TimeSpan.FromSeconds(30));
                Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                // Polls rather than reading once: a faulted read or an older version counts as not
                // yet, until ten seconds pass.
                WaitUntil(() => ReadFirmwareVersionAsync().ContinueWith(t => !t.IsFaulted && t.Result == "1.9.5").Result, TimeSpan.FromSeconds(10));
            }
        }

        [Fact]
        public async Task A_package_whose_image_is_no_conexant_image_is_refused()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.ConexantHid))
            using (var updater = CreateFactory().Create(device, MakePackage(MakeImage(Encoding.ASCII.GetBytes("not an image")), "1.9.5")))
            {
                await ((IInitializable)updater).InitializeAsync();

                // Refused as an invalid firmware file at the precondition check, and
                // StartUpdateAsync then throws instead of starting.
                Assert.Equal(PreconditionStatusCode.InvalidFirmwareFile, await updater.GetPreconditionStatusAsync());
                await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(() => updater.StartUpdateAsync());
            }
        }
    }
}
