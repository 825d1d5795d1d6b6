/*
 * Runs the over-the-air updater engine on simulated headsets: a full update driven through the
 * CydaZo command line to a headset reached via a simulated dongle, a transfer the simulator
 * refuses, and the command that sends a device into firmware update mode. CreateUpdater builds the
 * engine by reflection from a logger, a precondition checker, the image path, the device and a
 * configuration whose reboot awaiter throws if used. Each test runs its own simulator and
 * temporary folder.
 */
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
using CytaDor.Tests.CydaZo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The CSR over-the-air engine (037) on the simulated headset: erase, CRC, chunked write,
    /// verification, version, flashing; over the headset's own GN protocol link and, from
    /// CydaZo's start, through the Bluetooth dongle that carries it.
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


        /// <summary>
        /// As 042's factory makes it for a USB headset, which is its own over-the-air device.
        /// </summary>
        private static CsrOtaFirmwareUpdater CreateUpdater(FwuDevice usbDevice, string file)
        {
            var logger = (ILogger)NullLogger.Instance;
            // CreateEngine matches parameters by position, so this order must fit one of the
            // engine's constructors; the configuration takes the device's own protocol id.
            return CreateEngine<CsrOtaFirmwareUpdater>(logger, new CsrOtaPreconditionChecker(logger, usbDevice), file, usbDevice,
                new CsrOtaConfiguration(new NoRebootAwaiter(), usbDevice.FirmwareUpdateProtocolId));
        }

        [Fact]
        public void Sends_the_image_through_the_dongle_and_the_headset_returns_with_the_version_of_the_file()
        {
            // The headset's link field reads dongle rather than usb, so it is reached through the
            // simulated dongle listed first.
            using (new SimulatedHeadsets("Fenlario Test Dongle, 0x0B0E, 0x2520, 0x2521, 70BF92C25203, 1.0.0, usb, yes",
                       "Fenlario OTA Test Headset, 0x0B0E, 0x2530, 0x2531, 70BF92C25301, 1.2.0, dongle, yes, fwu=7"))
            {
                // -p 2530 matches the headset's normal PID in its simulator line, and the suffix
                // of the 6000-byte image carries 0x2531, the PID after it in that line.
                var run = CydaZoRun.Main("-p", "2530", "-f", MakeDfuFile(folder, "1 1.9.0 test build", 0x0B0E, 0x2531, imageSize: 6000));

                Assert.True(run.ExitCode == 0, run.ToString());
                Assert.Contains("100%  complete", run.Output);
                // Polled with a fresh run every 100 ms for up to 15 seconds, since the headset
                // must come back before it reports 1.9.0.
                WaitUntil(() => CydaZoRun.Main("-firmwareversion", "-p", "2530").Output.Trim() == "1.9.0", TimeSpan.FromSeconds(15));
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
                // Typed after InitializeAsync and before the update starts, so the refusal comes
                // during the transfer rather than during initialization.
                simulator.Type("fail ota " + Serial);

                var end = EndOf(updater);
                await updater.StartUpdateAsync();

                var (status, _) = await Within(end, TimeSpan.FromSeconds(60));
                // The end report must carry UnrecoverableError, not just any failure status.
                Assert.Equal(FirmwareUpdateProgressStatus.UnrecoverableError, status);
                // The headset still reports its original version afterwards.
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
                // Opened by hand because the catalogue entry needs UpdateModeCommandType.GnpWrite,
                // where OpenTestHeadsetAsync always passes None.
                var info = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                var entry = new Device("Fenlario Test Headset", VendorId.Fenlario, NormalPid, VendorId.Fenlario, DfuPid,
                    ProductTypeId.None, 1, UpdateProtocol.CsrDfu, Array.Empty<UpdateProtocol>(), UpdateModeCommandType.GnpWrite);
                using (var device = new FwuDevice(NullLogger.Instance, info, entry))
                {
                    // The device is disposed once the command is sent; after that the test only
                    // watches the bus.
                    await device.EnterFwUpdateModeAsync();
                }

                var usb = CreateUsbService(services);
                // Polls every 100 ms for up to 10 seconds until the DFU PID appears.
                WaitUntil(() => usb.IsAttached(VendorId.Fenlario, DfuPid), TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// A single-image CSR OTA update does not wait for the reboot.
        /// </summary>
        private sealed class NoRebootAwaiter : DeviceRebootAwaiter
        {
            /// <summary>
            /// Throws if ever called, so an update that did wait for a reboot would fail rather
            /// than pass.
            /// </summary>
            public override Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait, CancellationToken cancellationToken) =>
                throw new NotSupportedException("not used by a single-image update");
        }
    }
}
