/*
 * Starts the Bluetooth LE hub from a service container wired like the application's, under three
 * simulator setups: one LE headset, one USB-only headset, and no simulator at all. Each test
 * builds its own provider through CydaZoBluetoothLeServices and starts the hub through
 * StartWithin, which fails the test with a message if StartAsync hangs. In the LE case the found
 * device goes to the GN protocol factory from the same provider, and its name is read a second
 * way. The nested usings dispose the provider before the simulator stops.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth;
using CytaDor.DeviceApis.Bluetooth.Le;
using CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp;
using CytaDor.DeviceApis.LanvaRen.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CytaDor.Tests.Bluetooth
{
    /// <summary>
    /// The Bluetooth LE hub and GN protocol factory, registered as CydaZo's CommandFactory
    /// registers them, against the headset simulator. The tests share the process-wide
    /// HEADSET_SIM_SOCKET, so they run one at a time with the other simulator tests.
    /// </summary>
    [Collection("Headset simulator")]
    public class BluetoothLeDeviceHubTests
    {
        /// <summary>
        /// Upper bound for each StartAsync in StartWithin; past it the test fails with a message
        /// instead of awaiting forever.
        /// </summary>
        private static readonly TimeSpan StartTimeout = TimeSpan.FromSeconds(30);

        [Fact]
        public async Task The_hub_finds_an_LE_headset_and_its_name_is_read_over_GN_protocol()
        {
            // The simulator is set up before the provider is built, so the hub can see the headset
            // when it starts; the asserts below expect the first field as the name and 0x24A0 as
            // the product id.
            using (new SimulatedHeadsets("Test LE Headset, 0x0B0E, 0x24A0, 0x24A1, LE000123, 1.2.3, ble, yes"))
            using (var services = CydaZoBluetoothLeServices())
            {
                var hub = services.GetRequiredService<IBluetoothLeDeviceHub>();
                await StartWithin(hub, StartTimeout);

                // Assert.Single fails on zero or on more than one device, so exactly this headset
                // must come through.
                var device = Assert.Single(hub.GetAllDevices());
                Assert.Equal("Test LE Headset", device.Name);
                // The same vendor that the provider's DeviceFilter is built to allow.
                Assert.Equal(VendorId.CytaDor, device.VendorId);
                Assert.Equal(0x24A0, device.ProductId.Value);

                var factory = services.GetRequiredService<IGnProtocolOverBluetoothLeFactory>();
                // Create is asynchronous and returns a disposable protocol object, which the using
                // disposes before the provider and the simulator.
                using (var gnp = await factory.Create(device))
                {
                    // The name is read over the protocol, not taken from discovery, so matching
                    // the same text shows that both paths agree.
                    Assert.Equal("Test LE Headset", await gnp.ReadNameAsync(Address.HS1));
                }
            }
        }

        [Fact]
        public async Task With_no_Bluetooth_device_StartAsync_completes()
        {
            // This headset is offered over USB only, so the hub must still finish starting and
            // report no LE device.
            using (new SimulatedHeadsets("Test USB Headset, 0x0B0E, 0x24A2, 0x24A3, USB000123, 1.2.3, usb, yes"))
            using (var services = CydaZoBluetoothLeServices())
            {
                var hub = services.GetRequiredService<IBluetoothLeDeviceHub>();
                await StartWithin(hub, StartTimeout);

                Assert.Empty(hub.GetAllDevices());
            }
        }

        [Fact]
        public async Task Without_the_simulator_StartAsync_completes()
        {
            // With no simulator, StartAsync must still complete in time and not wait for a device
            // that never appears.
            using (SimulatedHeadsets.None())
            using (var services = CydaZoBluetoothLeServices())
            {
                var hub = services.GetRequiredService<IBluetoothLeDeviceHub>();
                await StartWithin(hub, StartTimeout);

                Assert.Empty(hub.GetAllDevices());
            }
        }

        /// <summary>
        /// The Bluetooth LE part of CommandFactory.ConfigureServices, with its logging when no log
        /// file is asked for.
        /// </summary>
        private static ServiceProvider CydaZoBluetoothLeServices()
        {
            var services = new ServiceCollection();
            // The open generic registration answers any ILogger<T> request with a NullLogger<T>,
            // so typed loggers resolve without a logging provider.
            services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
            services.AddSingleton<ILogger>(NullLogger.Instance);
            // Only this vendor passes the filter, which the first test relies on to get a single
            // device.
            services.AddSingleton<IDeviceFilter>(DeviceFilter.AllowVendorIds(VendorId.CytaDor));
            // As singletons, the hub the test starts is the same instance anything else in this
            // provider is given.
            services.AddSingleton<IBluetoothLeDeviceHub, BluetoothLeDeviceHub>();
            services.AddSingleton<IBluetoothLeDeviceFactory, BluetoothLeDeviceFactory>();
            services.AddSingleton<IGnProtocolOverBluetoothLeFactory, GnProtocolOverBluetoothLeFactory>();
            return services.BuildServiceProvider();
        }

        private static async Task StartWithin(IBluetoothLeDeviceHub hub, TimeSpan timeout)
        {
            // The task is kept so it can be compared with the WhenAny result and then awaited.
            var start = hub.StartAsync();
            // The delay is not cancelled when start wins; it simply runs out unobserved.
            var first = await Task.WhenAny(start, Task.Delay(timeout));
            Assert.True(first == start, $"StartAsync did not complete within {timeout}.");
            // Awaiting again rethrows any exception StartAsync ended with, which WhenAny alone
            // would not surface.
            await start;
        }
    }
}
