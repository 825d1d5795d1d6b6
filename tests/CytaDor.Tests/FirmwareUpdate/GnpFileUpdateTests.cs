/*
 * Runs a GnpFile update built by IFirmwareUpdaterFactory against the simulated headset, which
 * starts at 2.3.0, and reads the version back afterwards. UpdateAsync requests the GnpFile
 * protocol explicitly and checks preconditions. It takes the end from EndOf before
 * StartUpdateAsync and then waits at most 90 seconds for it. One test runs to Ended and finds the
 * package version; the other makes the simulator nack the file transfer and expects Error with the
 * old version kept.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using EngineTests = CytaDor.Tests.Engines.CsrSitelMxUvcTestSupport;
using static CytaDor.Tests.FirmwareUpdate.FirmwareUpdateTestSupport;

namespace CytaDor.Tests.FirmwareUpdate
{
    /// <summary>
    /// A GnpFile (018) update, as 042's factory builds it, of a package the test makes: file
    /// transfer, busy check and programming on the simulated headset.
    /// </summary>
    [Collection("Headset simulator")]
    public class GnpFileUpdateTests
    {
        private static async Task<(FirmwareUpdateProgressStatus Status, string Message)> UpdateAsync(FirmwareUpdateTestSupport support, string version)
        {
            using (var services = CreateServices())
            using (var device = await OpenHeadsetAsync(services))
            {
                var result = await services.GetRequiredService<IFirmwareUpdaterFactory>()
                    .GetFirmwareUpdaterAsync(device, support.MakePackage(version), FirmwareUpdateProtocolId.GnpFile);
                var updater = result.FirmwareUpdater.SomeOrDefault();
                // The direct cast requires the updater to implement IDisposable; the updater is
                // disposed before the device and the services that enclose it.
                using ((IDisposable)updater)
                {
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                    var end = EngineTests.EndOf(updater);
                    await updater.StartUpdateAsync();
                    return await EngineTests.Within(end, TimeSpan.FromSeconds(90));
                }
            }
        }

        [Fact]
        public async Task The_update_ends_and_the_headset_comes_back_with_the_package_version()
        {
            using (var support = new FirmwareUpdateTestSupport())
            {
                var (status, message) = await UpdateAsync(support, "2.4.0");

                Assert.True(status == FirmwareUpdateProgressStatus.Ended, $"{status}: {message}");
                Assert.Equal("2.4.0", await ReadFirmwareVersionAsync());
            }
        }

        [Fact]
        public async Task A_nack_during_the_transfer_fails_the_update_and_the_firmware_stays()
        {
            using (var support = new FirmwareUpdateTestSupport())
            {
                // The command is typed into the simulator before the update starts and names the
                // headset by its serial.
                support.Simulator.Type("nack file " + Serial);

                var (status, message) = await UpdateAsync(support, "2.4.0");

                // This engine reports the failure as Error with the message "Update failed", not
                // as UpdateFailed.
                Assert.Equal(FirmwareUpdateProgressStatus.Error, status);
                Assert.Equal("Update failed", message);
                // The version read back is still DeviceVersion, 2.3.0.
                Assert.Equal(DeviceVersion, await ReadFirmwareVersionAsync());
            }
        }
    }
}
