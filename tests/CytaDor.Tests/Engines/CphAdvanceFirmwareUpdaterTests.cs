using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.CphAdvance;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The CphAdvance engine with the DfuEngineWrapper stand-in, on the simulated headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class CphAdvanceFirmwareUpdaterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cph-advance-" + Guid.NewGuid().ToString("N"));

        public CphAdvanceFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A .dfu file as DfuEngineWrapper reads it: CSR header with the comment, image, DFU suffix
        /// and CRC-32.
        /// </summary>
        private string MakeDfuFile(string comment, bool breakCrc = false)
        {
            var header = new byte[16 + 64];
            Encoding.ASCII.GetBytes("CSR-dfu2").CopyTo(header, 0);
            BitConverter.GetBytes((ushort)2).CopyTo(header, 8);
            BitConverter.GetBytes((ushort)header.Length).CopyTo(header, 14);
            Encoding.ASCII.GetBytes(comment).CopyTo(header, 16);
            var image = new byte[2000];
            new Random(3).NextBytes(image);
            var suffix = new byte[12];
            BitConverter.GetBytes((ushort)0x0100).CopyTo(suffix, 0);
            BitConverter.GetBytes((ushort)DfuPid.Value).CopyTo(suffix, 2);
            BitConverter.GetBytes((ushort)0x0B0E).CopyTo(suffix, 4);
            BitConverter.GetBytes((ushort)0x0100).CopyTo(suffix, 6);
            Encoding.ASCII.GetBytes("UFD").CopyTo(suffix, 8);
            suffix[11] = 16;

            var bytes = new byte[header.Length + image.Length + suffix.Length];
            header.CopyTo(bytes, 0);
            image.CopyTo(bytes, header.Length);
            suffix.CopyTo(bytes, header.Length + image.Length);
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

            var path = Path.Combine(folder, "base.dfu");
            using (var output = File.Create(path))
            {
                output.Write(bytes, 0, bytes.Length);
                output.Write(BitConverter.GetBytes(breakCrc ? ~crc : crc), 0, 4);
            }

            return path;
        }

        [Fact]
        public async Task Downloads_and_manifests_the_dfu_file_and_the_update_ends()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrStmHid))
            {
                var usb = CreateUsbService(services);
                var updater = new CphAdvanceFirmwareUpdater(NullLogger.Instance, usb, services.GetRequiredService<IUsbDeviceScannerFactory>(),
                    device, MakeDfuFile("1 1.9.2 base"));
                using (updater)
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());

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
        public async Task A_dfu_file_with_a_broken_crc_is_refused()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrStmHid))
            {
                var updater = new CphAdvanceFirmwareUpdater(NullLogger.Instance, CreateUsbService(services),
                    services.GetRequiredService<IUsbDeviceScannerFactory>(), device, MakeDfuFile("1 1.9.2 base", breakCrc: true));
                using (updater)
                {
                    await updater.InitializeAsync();

                    Assert.Equal(PreconditionStatusCode.InvalidDfuFile, await updater.GetPreconditionStatusAsync());
                    await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(() => updater.StartUpdateAsync());
                }
            }
        }
    }
}
