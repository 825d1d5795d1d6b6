/*
 * Asks IFirmwareUpdaterFactory for an updater for a simulated headset whose catalogue entry names
 * protocol 13 or 18. It checks which updater type comes back and that the updater's preconditions
 * are Ok. A further test has the simulated headset report only protocol 13 while the catalogue
 * names 18, and expects FirmwareUpdateProtocolException from the factory.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb;
using CytaDor.DeviceApis.FirmwareUpdate.GnpFile;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static CytaDor.Tests.FirmwareUpdate.FirmwareUpdateTestSupport;

namespace CytaDor.Tests.FirmwareUpdate
{
    /// <summary>
    /// 042's updater factory, registered by 019's AddFirmwareUpdate, given the protocol id that the
    /// DeviceInfo catalogue names for the headset (as 008 passes a matched device's primary one).
    /// </summary>
    [Collection("Headset simulator")]
    public class FirmwareUpdaterFactoryTests
    {
        /// <summary>
        /// The simulated headset reports both 13 and 18 by default, so the two cases differ only in
        /// the catalogue's protocol id.
        /// </summary>
        [Theory]
        [InlineData(13, typeof(GnpFileFirmwareUpdater))]
        [InlineData(18, typeof(BulkUsbFirmwareUpdater))]
        public async Task Builds_the_engine_of_the_catalogued_protocol(int protocolId, Type engine)
        {
            using (var support = new FirmwareUpdateTestSupport())
            using (var services = CreateServices(protocolId))
            using (var device = await OpenHeadsetAsync(services))
            {
                // The opened device carries the protocol id from the catalogue that was passed to
                // CreateServices.
                Assert.Equal((FirmwareUpdateProtocolId)protocolId, device.FirmwareUpdateProtocolId);

                var result = await services.GetRequiredService<IFirmwareUpdaterFactory>()
                    .GetFirmwareUpdaterAsync(device, support.MakePackage("2.4.0"), device.FirmwareUpdateProtocolId);

                // SomeOrDefault unwraps the factory result. The using on the "as" cast disposes
                // the updater only if it implements IDisposable, and a null expression is skipped.
                var updater = result.FirmwareUpdater.SomeOrDefault();
                using (updater as IDisposable)
                {
                    Assert.IsType(engine, updater);
                    Assert.Equal(PreconditionStatusCode.Ok, await updater.GetPreconditionStatusAsync());
                }
            }
        }

        [Fact]
        public async Task Refuses_a_catalogued_protocol_that_the_headset_does_not_report()
        {
            using (var support = new FirmwareUpdateTestSupport(deviceProtocols: "13"))
            using (var services = CreateServices(protocolId: 18))
            using (var device = await OpenHeadsetAsync(services))
            {
                // The device still opens with protocol 18 from the catalogue; the exception comes
                // from the factory, because the headset reports only 13.
                await Assert.ThrowsAsync<FirmwareUpdateProtocolException>(() => services.GetRequiredService<IFirmwareUpdaterFactory>()
                    .GetFirmwareUpdaterAsync(device, support.MakePackage("2.4.0"), device.FirmwareUpdateProtocolId));
            }
        }
    }
}
