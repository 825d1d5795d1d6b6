/*
 * Exercises the USB HID layer against the simulator. The scanner lists attached HID devices, the
 * GN protocol factory talks to one of them, and the raw HID device raises an input event when the
 * simulator is told to press a button. Each test builds a fresh provider with logging and the
 * scanner, and FindAttachedHeadset picks a headset by serial after starting the scanner. The
 * second test checks that a reply listener blocking its thread does not stall later replies on the
 * same protocol object.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.LanvaRen.Extensions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace CytaDor.Tests.Devices
{
    [Collection("Headset simulator")]
    public class UsbHidStackTests
    {
        /// <summary>
        /// Given by xUnit for the collection; used here only to type commands such as pressing and
        /// releasing a button.
        /// </summary>
        private readonly HeadsetSimulatorFixture simulator;

        public UsbHidStackTests(HeadsetSimulatorFixture simulator)
        {
            this.simulator = simulator;
        }

        private static async Task<UsbHidDeviceInfo> FindAttachedHeadset(ServiceProvider services, string serial)
        {
            var scanner = services.GetRequiredService<IUsbDeviceScanner>();
            // Started before AttachedHidDevices is read.
            await scanner.StartAsync();
            // Single throws when the serial matches no device or several, so the test fails at the
            // lookup rather than later.
            return scanner.AttachedHidDevices.Single(device => device.SerialNumber.Value == serial);
        }

        [Fact]
        public async Task Scanner_reports_the_simulated_headset_and_the_GN_protocol_reads_its_identity()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var headset = await FindAttachedHeadset(services, "00003D733C6F0F");

                Assert.Equal(VendorId.Fenlario, headset.VendorId);
                Assert.Equal(new ProductId(0x4001), headset.ProductId);

                // Built directly, not from the provider; IsSupported is asserted first, so an
                // unsupported headset fails here and not inside Create.
                var factory = new GnProtocolOverUsbHidFactory(NullLogger.Instance, new RawPacketDataReader());
                Assert.True(factory.IsSupported(headset));
                using (var gnp = factory.Create(headset))
                {
                    Assert.Equal("Fenlario Engage 50", await gnp.ReadNameAsync(Address.PC));
                    Assert.Equal("2.3.0", (await gnp.ReadFirmwareVersionAsync(Address.PC)).ToString());
                }
            }
        }

        [Fact]
        public async Task A_waiter_that_blocks_after_its_reply_does_not_hold_up_the_next_reply()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var headset = await FindAttachedHeadset(services, "00003D733C6F0F");
                // The awaiter watches this same protocol object, and its handle completes on the
                // first reply packet.
                using (var gnp = new GnProtocolOverUsbHidFactory(NullLogger.Instance, new RawPacketDataReader()).Create(headset))
                using (var handle = new PacketAwaiter(gnp).CreateWaitHandle(packet => packet.Type == PacketType.Reply))
                {
                    // As the MxUvc engine's progress queue does after the reply to its last write.
                    var hold = new ManualResetEventSlim();
                    // Waits for a reply, then blocks its thread on hold, like a listener that
                    // never returns after seeing its packet.
                    async Task BlockAfterReply()
                    {
                        await handle.Wait(CancellationToken.None);
                        // A synchronous wait, so the continuation after the reply keeps its thread
                        // busy until hold is set.
                        hold.Wait();
                    }

                    // Started without awaiting, so the reads below run while it is blocked; the
                    // discard leaves its task unobserved.
                    _ = BlockAfterReply();
                    try
                    {
                        // Each read needs its own reply, so both returning shows that replies
                        // still reach their callers while the first waiter is blocked.
                        Assert.Equal("Fenlario Engage 50", await gnp.ReadNameAsync(Address.PC));
                        Assert.Equal("2.3.0", (await gnp.ReadFirmwareVersionAsync(Address.PC)).ToString());
                    }
                    finally
                    {
                        // In finally, so the blocked continuation is released even when a read
                        // fails, before the handle and the protocol are disposed.
                        hold.Set();
                    }
                }
            }
        }

        [Fact]
        public async Task A_button_press_on_the_headset_raises_the_switch_event()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                // A second simulated device, picked by its own serial.
                var headset = await FindAttachedHeadset(services, "70BF92C1A2B3");
                using (var device = new UsbHidDevice(NullLogger.Instance, headset))
                {
                    // The collection whose main usage page is the GN protocol one is where the
                    // switch event is expected.
                    var collection = device.TopLevelCollections.First(tlc => tlc.MainUsagePage == UsagePage.GnProtocol);
                    var pressed = new TaskCompletionSource<InputSwitchEventArgs>();
                    // TrySetResult keeps a second event from throwing once the task is already
                    // set.
                    collection.SwitchInputReceived += (sender, e) => pressed.TrySetResult(e);
                    // The handler is attached and the collection opened before the press is typed,
                    // so the event cannot arrive first.
                    collection.Open();

                    simulator.Type("press hook 70BF92C1A2B3");

                    // If the event does not come within five seconds, WhenAny returns the delay
                    // task and Assert.Same fails instead of hanging.
                    Assert.Same(pressed.Task, await Task.WhenAny(pressed.Task, Task.Delay(5000)));
                    Assert.Equal(Usage.Get(0xFF30, 0x20), pressed.Task.Result.Usage);
                    Assert.True(pressed.Task.Result.IsOn);
                    // Released again, so the hook is back off for the later tests in the
                    // collection.
                    simulator.Type("release hook 70BF92C1A2B3");
                }
            }
        }
    }
}
