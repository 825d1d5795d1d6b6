/*
 * Runs the DFU updater engine against a simulated headset, with a fresh simulator per test. Each
 * test writes a .dfu file or zipped package into a per-instance temporary folder and builds the
 * engine by reflection from a logger, the USB service, the device and that path. The update tests
 * keep a fixed order: InitializeAsync, subscribing to the end report, switching the simulator into
 * DFU mode, StartUpdateAsync, then a bounded wait for the end and a fresh read of the version.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Csr;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The CSR DFU engine (022) with the DfuEngineWrapper stand-in, on the simulated headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class CsrFirmwareUpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own folder, which
        /// Dispose deletes with all its contents.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "csr-dfu-" + Guid.NewGuid().ToString("N"));

        public CsrFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);


        [Fact]
        public async Task Updates_the_headset_in_DFU_mode_and_it_returns_with_the_version_of_the_file()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrDfu))
            {
                var usb = CreateUsbService(services);
                // The header comment carries 1.9.0, the version the assertions below expect as the
                // file version; 0x0B0E and the DFU PID go into the suffix as vendor and product
                // id.
                var file = MakeDfuFile(folder, "1 1.9.0 test build", 0x0B0E, DfuPid.Value);
                using (var updater = CreateEngine<CsrFirmwareUpdater>((ILogger)NullLogger.Instance, usb, device, file))
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                    Assert.Equal("1.9.0", updater.FirmwareFileVersion.ToString());
                    Assert.Equal(OriginalVersion, updater.DeviceFirmwareVersion.ToString());

                    // Subscribing before StartUpdateAsync means the end report cannot come before
                    // the test listens for it.
                    var end = EndOf(updater);
                    // The headset is switched into DFU mode, and seen on the bus under its DFU
                    // PID, before the update starts.
                    EnterDfuMode(simulator, usb);
                    await updater.StartUpdateAsync();

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                    Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                    // Read through a new service provider and device, since this device was opened
                    // before the headset left for DFU mode.
                    Assert.Equal("1.9.0", await ReadFirmwareVersionAsync());
                }
            }
        }

        [Fact]
        public async Task A_package_with_neither_an_English_nor_a_common_file_flashes_the_file_of_the_chosen_language()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrDfu))
            {
                var usb = CreateUsbService(services);
                var source = Directory.CreateDirectory(Path.Combine(folder, "package")).FullName;
                var files = "";
                // Two language files, 0407 at 1.9.1 and 040C at 1.9.2, and no English or common
                // file.
                foreach (var (language, version) in new[] { ("0407", "1.9.1"), ("040C", "1.9.2") })
                {
                    // Each file is made in a folder of its own because MakeDfuFile always names
                    // its output firmware.dfu, then moved into the package under its language id.
                    var dfu = MakeDfuFile(Directory.CreateDirectory(Path.Combine(folder, language)).FullName,
                        $"1 {version} test build", 0x0B0E, DfuPid.Value);
                    File.Move(dfu, Path.Combine(source, language + ".dfu"));
                    files += $@"<file name=""{language}.dfu""><content>firmware</content><target>base</target>" +
                             $@"<version>{version}</version><language id=""0x{language}"">{language}</language></file>";
                }

                File.WriteAllText(Path.Combine(source, "info.xml"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Fenlario Test Headset"" releaseDate=""2024-05-01"" version=""1.9.2"">
  <targetUsbPids><usbPid>0x{NormalPid.Value:X4}</usbPid><usbPid>0x{DfuPid.Value:X4}</usbPid></targetUsbPids>
  <files>{files}</files>
</buildVector>");
                var package = Path.Combine(folder, "package.zip");
                ZipFile.CreateFromDirectory(source, package);
                using (var updater = CreateEngine<CsrFirmwareUpdater>((ILogger)NullLogger.Instance, usb, device, package))
                {
                    await updater.InitializeAsync();
                    // Set after InitializeAsync; since the two files differ in version, reading
                    // 1.9.2 at the end shows that the 040C file was flashed.
                    updater.LanguageCode = new LanguageId(0x040C);

                    var end = EndOf(updater);
                    EnterDfuMode(simulator, usb);
                    await updater.StartUpdateAsync();

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                    Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                    Assert.Equal("1.9.2", await ReadFirmwareVersionAsync());
                }
            }
        }

        [Fact]
        public async Task A_dfu_file_with_a_broken_crc_is_refused_as_invalid()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrDfu))
            {
                var usb = CreateUsbService(services);
                // breakCrc writes the complement of the correct CRC, so the file differs from a
                // valid one only in its last four bytes.
                var file = MakeDfuFile(folder, "1 1.9.0 test build", 0x0B0E, DfuPid.Value, breakCrc: true);
                using (var updater = CreateEngine<CsrFirmwareUpdater>((ILogger)NullLogger.Instance, usb, device, file))
                {
                    await updater.InitializeAsync();

                    // The bad CRC shows up as a precondition status right after InitializeAsync,
                    // without any switch to DFU mode.
                    Assert.Equal(PreconditionStatusCode.InvalidDfuFile, await updater.GetPreconditionStatusAsync());
                    var refused = await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(() => updater.StartUpdateAsync());
                }
            }
        }
    }
}
