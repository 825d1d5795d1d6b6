using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Csr;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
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
        private readonly string folder = Path.Combine(Path.GetTempPath(), "csr-dfu-" + Guid.NewGuid().ToString("N"));

        public CsrFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A .dfu file: the CSR header with its comment, the image, and the DFU suffix with its CRC.
        /// </summary>
        private string MakeDfuFile(string comment, int vendorId, int productId, bool breakCrc = false)
        {
            var header = new byte[16 + 64];
            Encoding.ASCII.GetBytes("CSR-dfu2").CopyTo(header, 0);
            BitConverter.GetBytes((ushort)2).CopyTo(header, 8);
            BitConverter.GetBytes((ushort)header.Length).CopyTo(header, 14);
            Encoding.ASCII.GetBytes(comment).CopyTo(header, 16);
            var image = new byte[3000];
            new Random(7).NextBytes(image);

            using (var file = new MemoryStream())
            {
                file.Write(header, 0, header.Length);
                file.Write(image, 0, image.Length);
                foreach (var value in new[] { 0x0190, productId, vendorId, 0x0100 })
                {
                    file.Write(BitConverter.GetBytes((ushort)value), 0, 2);
                }

                file.Write(new byte[] { (byte)'U', (byte)'F', (byte)'D', 16 }, 0, 4);
                var bytes = file.ToArray();
                BitConverter.GetBytes((uint)bytes.Length + 4).CopyTo(bytes, 10);
                var crc = 0xFFFFFFFFu;
                foreach (var b in bytes)
                {
                    crc ^= b;
                    for (var bit = 0; bit < 8; bit++)
                    {
                        crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                    }
                }

                var path = Path.Combine(folder, "firmware.dfu");
                using (var output = File.Create(path))
                {
                    output.Write(bytes, 0, bytes.Length);
                    output.Write(BitConverter.GetBytes(breakCrc ? ~crc : crc), 0, 4);
                }

                return path;
            }
        }

        [Fact]
        public async Task Updates_the_headset_in_DFU_mode_and_it_returns_with_the_version_of_the_file()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrDfu))
            {
                var usb = CreateUsbService(services);
                var file = MakeDfuFile("1 1.9.0 test build", 0x0B0E, DfuPid.Value);
                using (var updater = CreateEngine<CsrFirmwareUpdater>((ILogger)NullLogger.Instance, usb, device, file))
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                    Assert.Equal("1.9.0", updater.FirmwareFileVersion.ToString());
                    Assert.Equal(OriginalVersion, updater.DeviceFirmwareVersion.ToString());

                    var end = EndOf(updater);
                    EnterDfuMode(simulator, usb);
                    await updater.StartUpdateAsync();

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                    Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                    Assert.Equal("1.9.0", await ReadFirmwareVersionAsync());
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
                var file = MakeDfuFile("1 1.9.0 test build", 0x0B0E, DfuPid.Value, breakCrc: true);
                using (var updater = CreateEngine<CsrFirmwareUpdater>((ILogger)NullLogger.Instance, usb, device, file))
                {
                    await updater.InitializeAsync();

                    Assert.Equal(PreconditionStatusCode.InvalidDfuFile, await updater.GetPreconditionStatusAsync());
                    var refused = await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(() => updater.StartUpdateAsync());
                }
            }
        }
    }
}
