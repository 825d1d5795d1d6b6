/*
 * Runs the CphAdvance updater on the simulated headset with a DFU file packed by the shared
 * helpers, and checks one good package and one with a broken CRC. The updater gets a USB service
 * and the scanner factory from the same provider that opened the device. In the good case the
 * headset is put into DFU mode just before the update starts, and the version is read back once
 * the end status arrives. In the broken case the precondition check refuses the file, and starting
 * throws. Files go to a per-instance temp folder.
 */
using System;
using System.IO;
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
        /// <summary>
        /// A new folder per test instance, made in the constructor and deleted with its contents in
        /// Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "cph-advance-" + Guid.NewGuid().ToString("N"));

        public CphAdvanceFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);


        [Fact]
        public async Task Downloads_and_manifests_the_dfu_file_of_the_package_and_the_update_ends()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrStmHid))
            {
                // Kept in a variable because EnterDfuMode needs the same USB service the updater
                // uses.
                var usb = CreateUsbService(services);
                // The DFU file is built for DfuPid.Value and packed as version 1.9.2, which the
                // final read expects.
                var updater = new CphAdvanceFirmwareUpdater(NullLogger.Instance, usb, services.GetRequiredService<IUsbDeviceScannerFactory>(),
                    device, MakePackage(MakeDfuFile(folder, "1 1.9.2 base", 0x0B0E, DfuPid.Value), "1.9.2"));
                using (updater)
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());

                    // The end is watched before DFU mode is entered and the update starts, so no
                    // status is missed.
                    var end = EndOf(updater);
                    // DFU mode is entered after initialization and before StartUpdateAsync.
                    EnterDfuMode(simulator, usb);
                    await updater.StartUpdateAsync();

                    var (status, message) = await Within(end, TimeSpan.FromSeconds(60));
                    Assert.True(status == FirmwareUpdateProgressStatus.Ended, message);
                    // Read from the headset once the update has ended.
                    Assert.Equal("1.9.2", await ReadFirmwareVersionAsync());
                }
            }
        }

        [Fact]
        public async Task A_package_whose_dfu_file_has_a_broken_crc_is_refused()
        {
            using (SimulateTestHeadset())
            using (var services = CreateServices())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.CsrStmHid))
            {
                // The same file as in the good case but with breakCrc set, so only the CRC
                // differs.
                var updater = new CphAdvanceFirmwareUpdater(NullLogger.Instance, CreateUsbService(services),
                    services.GetRequiredService<IUsbDeviceScannerFactory>(), device, MakePackage(MakeDfuFile(folder, "1 1.9.2 base", 0x0B0E, DfuPid.Value, breakCrc: true), "1.9.2"));
                using (updater)
                {
                    await updater.InitializeAsync();

                    // The broken CRC is reported as an invalid DFU file when the preconditions are
                    // read after InitializeAsync, and StartUpdateAsync then throws.
                    Assert.Equal(PreconditionStatusCode.InvalidDfuFile, await updater.GetPreconditionStatusAsync());
                    await Assert.ThrowsAsync<PreconditionNotSatisfiedException>(() => updater.StartUpdateAsync());
                }
            }
        }
    }
}
