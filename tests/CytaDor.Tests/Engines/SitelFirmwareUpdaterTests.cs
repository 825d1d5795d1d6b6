/*
 * Drives SitelFirmwareUpdater through a full update of a simulated headset, and drives the CydaZo
 * command line through an update of a headset reached through a simulated dongle. Each test builds
 * a zipped build vector in its own temporary folder with MakePackage, runs the update, then checks
 * the end status and the firmware version read back. UpdateAsync keeps the order the updater
 * needs: InitializeAsync, a precondition check that must be Ok, entering DFU mode on the
 * simulator, then StartUpdateAsync. The end is taken before the start and awaited for at most 90
 * seconds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Sitel;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CytaDor.Tests.CydaZo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The Sitel engine (032) with the SitelHidFwuWrapper stand-in, on the simulated headset; over
    /// the air, from CydaZo's start, to the headset behind a dongle.
    /// </summary>
    [Collection("Headset simulator")]
    public class SitelFirmwareUpdaterTests : IDisposable
    {
        /// <summary>
        /// The random GUID gives each test instance its own folder, and xUnit makes a new instance
        /// for every test, so packages from different tests never share a path.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "sitel-" + Guid.NewGuid().ToString("N"));

        public SitelFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Deletes the folder recursively, taking the source tree and package.zip with it.
        /// </summary>
        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A build vector for the test headset with one base firmware image for the Sitel target 1.
        /// </summary>
        private string MakePackage(string imageName, string image, int usbPid = 0x24A1, int gnpAddress = 1)
        {
            var source = Directory.CreateDirectory(Path.Combine(folder, "source")).FullName;
            // usbPid is written as 0x followed by four uppercase hex digits, so the default gives
            // 0x24A1 and 0x2541 stays 0x2541; gnpAddress is written as a plain decimal number.
            File.WriteAllText(Path.Combine(source, "info.xml"), $@"<?xml version=""1.0"" encoding=""utf-8""?>
<buildVector productName=""Fenlario Test Headset"" releaseDate=""2024-05-01"" version=""1.9.0"">
  <targetUsbPids>
    <usbPid>0x{usbPid:X4}</usbPid>
  </targetUsbPids>
  <files>
    <file name=""{imageName}"">
      <content>firmware</content>
      <target>base</target>
      <version>1.9.0</version>
      <gnpAddress>{gnpAddress}</gnpAddress>
      <sitelHidTargetId>1</sitelHidTargetId>
      <updateOrder>1</updateOrder>
    </file>
  </files>
</buildVector>");
            File.WriteAllText(Path.Combine(source, imageName), image);
            // The zip is placed in folder, outside source, so the archive never includes itself; a
            // second call within one test would fail because package.zip already exists.
            var zip = Path.Combine(folder, "package.zip");
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        private async Task<(FirmwareUpdateProgressStatus Status, string Message)> UpdateAsync(SimulatedHeadsets simulator, string package)
        {
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.SitelHid))
            {
                var usb = CreateUsbService(services);
                // The fourth constructor argument is null; the USB service comes from the same
                // provider that opened the device.
                using (var updater = new SitelFirmwareUpdater(NullLogger.Instance, usb, services.GetRequiredService<IUsbDeviceScannerFactory>(), null, device, package))
                {
                    await updater.InitializeAsync();
                    // A precondition status other than Ok stops the test here, before the
                    // simulator is put into DFU mode.
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());

                    var end = EndOf(updater);
                    EnterDfuMode(simulator, usb);
                    await updater.StartUpdateAsync();
                    return await Within(end, TimeSpan.FromSeconds(90));
                }
            }
        }

        [Fact]
        public async Task Writes_the_image_and_the_headset_boots_normal_with_its_version()
        {
            using (var simulator = SimulateTestHeadset())
            {
                // The image text carries 1.9.0, the same version the build vector names, and that
                // is the value the later version read expects.
                var (status, message) = await UpdateAsync(simulator, MakePackage("base.bin", "Sitel base image, version=1.9.0\n"));

                // The message is shown only when the status is not Ended, so a failure reports the
                // updater's reason.
                Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                Assert.Equal("1.9.0", await ReadFirmwareVersionAsync());
            }
        }

        [Fact]
        public void Writes_the_image_over_the_air_to_the_headset_behind_the_dongle()
        {
            // Two simulated devices: a dongle connected over USB, and a headset whose connection
            // field is dongle and whose starting version is 1.2.0.
            using (new SimulatedHeadsets("Fenlario Test Dongle, 0x0B0E, 0x2520, 0x2521, 70BF92C25202, 1.0.0, usb, yes",
                       "Fenlario Sitel OTA Test Headset, 0x0B0E, 0x2540, 0x2541, 70BF92C25401, 1.2.0, dongle, yes, fwu=12"))
            {
                // The run selects product 2540, but the package targets only 0x2541 at GNP address
                // 4; 0x2540 and 0x2541 are the two ids the simulated headset is listed with.
                var run = CydaZoRun.Main("-p", "2540", "-f", MakePackage("headset.bin", "Sitel headset image, version=1.9.0\n", 0x2541, 4));

                Assert.True(run.ExitCode == 0, run.ToString());
                // The two spaces between "100%" and "complete" are part of the expected output.
                Assert.Contains("100%  complete", run.Output);
                // A second CydaZo run with -firmwareversion prints the headset's version, and Trim
                // removes the surrounding whitespace and newline.
                Assert.Equal("1.9.0", CydaZoRun.Main("-firmwareversion", "-p", "2540").Output.Trim());
            }
        }

        [Fact]
        public async Task A_hex_image_with_a_bad_checksum_fails_the_update()
        {
            using (var simulator = SimulateTestHeadset())
            {
                // The first record's bytes sum to 0x88, so Intel HEX expects a checksum byte of
                // 0x78; FF breaks the record, while the end-of-file record that follows is valid.
                var (status, message) = await UpdateAsync(simulator, MakePackage("base.hex", ":10000000000102030405060708090A0B0C0D0E0FFF\n:00000001FF\n"));

                Assert.Equal(FirmwareUpdateProgressStatus.UpdateFailed, status);
                // The failure reason comes back in the message as this exact status name.
                Assert.Equal("STATUS_FILE_FORMAT_ERROR", message);
            }
        }
    }
}
