/*
 * Starts a simulated headset, finds it through the USB scanner and builds a telephony device for
 * it with TelephonyDeviceFactory. It then checks that a hook press typed into the simulator
 * arrives as a HookSwitch ButtonInput event with value true and leaves the device off hook.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;
using ValmeRen;
using Xunit;

namespace Softphone.Tests
{
    public class HeadsetButtonTests
    {
        private const string Serial = "70BF92C1A2B3";

        [Fact]
        public void HookPressOnSimulatedHeadsetReachesTelephonyDeviceButtonEvent()
        {
            using (var simulator = new CytaDor.Tests.SimulatedHeadsets(
                $"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            {
                var deviceInfo = AttachedHeadset();
                // Created inside the simulator's using block, so the device is disposed before the
                // simulator process ends.
                using (var device = TelephonyDeviceFactory.CreateInstance(deviceInfo))
                {
                    Assert.NotNull(device);
                    Assert.True(device.IsHookStateSupported);

                    var hookEvents = new BlockingCollection<bool?>();
                    // Attached before the press is typed, so the event cannot arrive unobserved;
                    // events from other buttons are ignored.
                    device.ButtonInput += (sender, e) =>
                    {
                        if (e.Button == ButtonId.HookSwitch)
                        {
                            hookEvents.Add(e.Value);
                        }
                    };

                    simulator.Type($"press hook {Serial}");

                    bool? offHook;
                    // TryTake returns false after 10 s, which fails the test with this message
                    // instead of hanging.
                    Assert.True(hookEvents.TryTake(out offHook, TimeSpan.FromSeconds(10)), "no hook switch event");
                    Assert.True(offHook);
                    Assert.True(device.IsOffHook);
                }
            }
        }

        /// <summary>
        /// The simulated headset as the USB scanner (026, registered as 015 registers it) reports it.
        /// </summary>
        private static UsbHidDeviceInfo AttachedHeadset()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                scanner.StartAsync().GetAwaiter().GetResult();
                try
                {
                    // Single fails if the serial matches no device or more than one.
                    return scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                }
                finally
                {
                    scanner.Stop();
                }
            }
        }
    }
}
