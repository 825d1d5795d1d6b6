using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.CsrOta;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The CSR over-the-air engine (037) on the simulated headset, over its own GN protocol link:
    /// erase, CRC, chunked write, verification, version, flashing.
    /// </summary>
    [Collection("Headset simulator")]
    public class CsrOtaFirmwareUpdaterTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "csr-ota-" + Guid.NewGuid().ToString("N"));

        public CsrOtaFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);


        private static CsrOtaFirmwareUpdater CreateUpdater(FwuDevice usbDevice, string file)
        {
            var entry = new Device("Fenlario Test Headset", VendorId.Fenlario, NormalPid, VendorId.Fenlario, DfuPid,
                ProductTypeId.None, 1, UpdateProtocol.CsrOta, Array.Empty<UpdateProtocol>(), UpdateModeCommandType.None);
            var otaDevice = new FwuOtaDevice(entry, usbDevice.PrimaryGnpAddress, usbDevice);
            var logger = (ILogger)NullLogger.Instance;
            return CreateEngine<CsrOtaFirmwareUpdater>(logger, new CsrOtaPreconditionChecker(logger, otaDevice), file, otaDevice,
                new CsrOtaConfiguration(new NoRebootAwaiter(), otaDevice.FirmwareUpdateProtocolId));
        }

        [Fact]
        public async Task Sends_the_image_over_the_air_and_the_headset_returns_with_the_version_of_the_file()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrOta))
            using (var updater = CreateUpdater(device, MakeDfuFile(folder, "1 1.9.0 test build", 0x0B0E, DfuPid.Value, imageSize: 6000)))
            {
                await updater.InitializeAsync();
                Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                Assert.Equal("1.9.0", updater.FirmwareFileVersion.ToString());

                var end = EndOf(updater);
                await updater.StartUpdateAsync();

                var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                Assert.True(status == FirmwareUpdateProgressStatus.Ended, $"{status}: {message}");
                var version = "";
                WaitUntil(() => (version = TryReadFirmwareVersion()) == "1.9.0", TimeSpan.FromSeconds(15));
            }
        }

        [Fact]
        public async Task A_NACK_during_the_transfer_fails_the_update_as_unrecoverable()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrOta))
            using (var updater = CreateUpdater(device, MakeDfuFile(folder, "1 1.9.0 test build", 0x0B0E, DfuPid.Value, imageSize: 6000)))
            {
                await updater.InitializeAsync();
                simulator.Type("fail ota " + Serial);

                var end = EndOf(updater);
                await updater.StartUpdateAsync();

                var (status, _) = await Within(end, TimeSpan.FromSeconds(60));
                Assert.Equal(FirmwareUpdateProgressStatus.UnrecoverableError, status);
                Assert.Equal(OriginalVersion, await ReadFirmwareVersionAsync());
            }
        }

        /// <summary>
        /// The command that sends a gnp_write device into firmware update mode (DFU
        /// FIRMWARE_UPDATE_OVER_DFU): the headset comes back with its DFU PID.
        /// </summary>
        [Fact]
        public async Task The_enter_firmware_update_mode_command_brings_the_headset_back_with_its_DFU_PID()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                await scanner.StartAsync();
                var info = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                var entry = new Device("Fenlario Test Headset", VendorId.Fenlario, NormalPid, VendorId.Fenlario, DfuPid,
                    ProductTypeId.None, 1, UpdateProtocol.CsrDfu, Array.Empty<UpdateProtocol>(), UpdateModeCommandType.GnpWrite);
                using (var device = new FwuDevice(NullLogger.Instance, info, entry))
                {
                    await device.EnterFwUpdateModeAsync();
                }

                var usb = CreateUsbService(services);
                WaitUntil(() => usb.IsAttached(VendorId.Fenlario, DfuPid), TimeSpan.FromSeconds(10));
            }
        }

        private static string TryReadFirmwareVersion()
        {
            try
            {
                return ReadFirmwareVersionAsync().GetAwaiter().GetResult();
            }
            catch (Exception)
            {
                return null; // rebooting
            }
        }

        /// <summary>
        /// A single-image CSR OTA update does not wait for the reboot.
        /// </summary>
        private sealed class NoRebootAwaiter : DeviceRebootAwaiter
        {
            public override Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait, CancellationToken cancellationToken) =>
                throw new NotSupportedException("not used by a single-image update");
        }
    }
}
