/*
 * Runs the bulk USB firmware updater end to end on the simulated test headset and checks the
 * version the headset reports afterwards. Each test opens the headset through the shared support
 * helpers, builds a one-file package with MakeBuildVector, initializes the engine and starts the
 * update. It then waits for the end status under a time limit. The engine is given a
 * RescanningRebootAwaiter, so after the reboot it gets a device found by a new scan. The second
 * test tells the simulator to fail the bulk transfer and expects the original version to remain.
 * Files go to a per-instance temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;
using static CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;

namespace CytaDor.Tests.Engines
{
    /// <summary>
    /// The BulkUsb engine (011): the build vector goes over the WinUSB bulk pipes (winusb.dll
    /// stand-in), then the GN protocol system update, reboot and library merge, on the simulated
    /// headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class BulkUsbFirmwareUpdaterTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder, created in the
        /// constructor and deleted with its contents in Dispose.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "bulkusb-" + Guid.NewGuid().ToString("N"));

        public BulkUsbFirmwareUpdaterTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>
        /// A build vector for the test headset with one firmware file.
        /// </summary>
        private string MakeBuildVector(string version)
        {
            var image = new byte[5000];
            // The fixed seed gives the same image bytes on every run.
            new Random(11).NextBytes(image);
            var file = Path.Combine(folder, "system.bin");
            File.WriteAllBytes(file, image);
            // The version passed here is the one FirmwareFileVersion reports and, after a
            // successful update, the headset too.
            return MakePackage(file, version);
        }

        [Fact]
        public async Task Transfers_the_build_vector_over_bulk_USB_and_the_headset_returns_with_its_version()
        {
            // The usings dispose in reverse order: device, then awaiter with the providers made
            // while rescanning, then the test's provider, then the simulator.
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var awaiter = new RescanningRebootAwaiter())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.GnBulkUsb))
            {
                var file = MakeBuildVector("1.9.0");
                using (var updater = CreateEngine<BulkUsbFirmwareUpdater>((ILogger)NullLogger.Instance, file, device, new BulkUsbConfiguration(awaiter)))
                {
                    await updater.InitializeAsync();
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                    Assert.Equal("1.9.0", updater.FirmwareFileVersion.ToString());

                    // The end is watched before StartUpdateAsync, so an end reported while the
                    // start runs is not missed.
                    var end = EndOf(updater);
                    await updater.StartUpdateAsync();

                    // Status and message come back together, so a failure shows its reason in the
                    // assertion.
                    var (status, message) = await Within(end, TimeSpan.FromSeconds(90));
                    Assert.True(status == FirmwareUpdateProgressStatus.Ended, $"{status}: {message}");
                    // Read from the headset after its reboot, not from the engine.
                    Assert.Equal("1.9.0", await ReadFirmwareVersionAsync());
                }
            }
        }

        [Fact]
        public async Task A_transfer_the_headset_cannot_save_fails_the_update()
        {
            using (var simulator = SimulateTestHeadset())
            using (var services = CreateServices())
            using (var awaiter = new RescanningRebootAwaiter())
            using (var device = await OpenTestHeadsetAsync(services, UpdateProtocol.GnBulkUsb))
            {
                var file = MakeBuildVector("1.9.0");
                using (var updater = CreateEngine<BulkUsbFirmwareUpdater>((ILogger)NullLogger.Instance, file, device, new BulkUsbConfiguration(awaiter)))
                {
                    await updater.InitializeAsync();
                    // The simulator is told to fail the bulk transfer for this serial, after
                    // initialization and before the update starts.
                    simulator.Type("fail bulk " + Serial);

                    var end = EndOf(updater);
                    await updater.StartUpdateAsync();

                    var (status, _) = await Within(end, TimeSpan.FromSeconds(60));
                    Assert.Equal(FirmwareUpdateProgressStatus.UpdateFailed, status);
                    // The headset still reports its original version, so the failed transfer
                    // installed nothing.
                    Assert.Equal(OriginalVersion, await ReadFirmwareVersionAsync());
                }
            }
        }

        /// <summary>
        /// Finds the headset again after a reboot by scanning the simulated USB bus, as the
        /// facade's device hub does.
        /// </summary>
        private sealed class RescanningRebootAwaiter : DeviceRebootAwaiter, IDisposable
        {
            /// <summary>
            /// Every provider made while rescanning is kept until the awaiter is disposed, since
            /// the device returned came from one of them.
            /// </summary>
            private readonly List<ServiceProvider> scans = new List<ServiceProvider>();

            public override async Task<IFwuGnpDevice> WaitForDeviceInNormalModeAsync(Func<IFwuGnpDevice, Task<bool>> predicate, TimeSpan maxWait, CancellationToken cancellationToken)
            {
                // Each pass builds a new provider, so its scan reflects the bus as it is at that
                // moment, until the deadline.
                var deadline = DateTime.UtcNow + maxWait;
                while (DateTime.UtcNow < deadline)
                {
                    var services = CreateServices();
                    scans.Add(services);
                    try
                    {
                        var device = await OpenTestHeadsetAsync(services, UpdateProtocol.GnBulkUsb);
                        // The engine's predicate decides whether this is the device it waits for;
                        // false just tries again after the delay.
                        if (await predicate(device))
                        {
                            return device;
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // not back yet
                    }

                    // Half a second between scans; a cancelled token ends the wait with
                    // Task.Delay's cancellation exception.
                    await Task.Delay(500, cancellationToken);
                }

                // Reached only when no scan within maxWait gave a device that the predicate
                // accepted.
                throw new TimeoutException("The headset did not come back");
            }

            public void Dispose() => scans.ForEach(s => s.Dispose());
        }
    }
}
