using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.Tests;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using OneXPart = GaldeviaOneXIntegration_Part.GaldeviaOneXIntegration;

namespace GaldeviaOneXIntegration.Tests
{
    /// <summary>
    /// 001 as the host drives it: the part's MainForm joins HeadsetProvider (the simulated headset
    /// through ValmeRen) and GaldeviaClient (the stand-in one-X softphone) through CallManager.
    /// </summary>
    public class OneXCallControlTests
    {
        /// <summary>
        /// HeadsetPaths looks the device up by this serial, so it must match the serial inside the
        /// simulator's device line.
        /// </summary>
        private const string Serial = "70BF92C1A2B3";
        private const string Headset = "Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, " + Serial + ", 1.8.1, usb, yes";

        // GaldeviaClient registers on its first retry tick, 10 s after Start.
        private const int ConnectSeconds = 20;
        /// <summary>
        /// This is the wait for each single printed line once connected. The longer ConnectSeconds
        /// covers only the connection itself.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        [Fact]
        public void IncomingCallRingsHeadset()
        {
            WithConnectedPart((headset, softphone) =>
            {
                softphone.Type("incoming");
                Assert.True(headset.TryWaitFor("ringer on", Timeout), "the headset does not ring");

                // "end 1" names the call by the number 1, which the softphone also prints in
                // "AnswerCall 1" and "HangupCall 1".
                softphone.Type("end 1");
                Assert.True(headset.TryWaitFor("ringer off", Timeout), "the headset rings on");
            });
        }

        [Fact]
        public void HookButtonAnswersCall()
        {
            WithConnectedPart((headset, softphone) =>
            {
                softphone.Type("incoming");
                Assert.True(headset.TryWaitFor("ringer on", Timeout), "the headset does not ring");

                // Pressing hook while the headset rings must reach the softphone as AnswerCall,
                // and the part must then light the off-hook LED.
                headset.Type("press hook");
                Assert.True(softphone.TryWaitFor("received: AnswerCall 1", Timeout), "no AnswerCall");
                Assert.True(headset.TryWaitFor("off-hook LED on", Timeout), "the headset is not off hook");

                // Releasing the hook during the call must hang the call up on the softphone.
                headset.Type("release hook");
                Assert.True(softphone.TryWaitFor("received: HangupCall 1", Timeout), "no HangupCall");
            });
        }

        [Fact]
        public void SessionEndedReturnsHeadsetToIdle()
        {
            WithConnectedPart((headset, softphone) =>
            {
                softphone.Type("incoming");
                Assert.True(headset.TryWaitFor("ringer on", Timeout), "the headset does not ring");
                headset.Type("press hook");
                Assert.True(headset.TryWaitFor("off-hook LED on", Timeout), "the call is not answered on the headset");

                // When the softphone ends the call, the part must clear the off-hook LED without
                // any headset input.
                softphone.Type("end 1");
                Assert.True(headset.TryWaitFor("off-hook LED off", Timeout), "the headset stays off hook");
                // The test ends by releasing the hook that it pressed earlier, and nothing waits
                // for a reaction to this.
                headset.Type("release hook");
            });
        }

        /// <summary>
        /// Runs the steps with the simulated headset and the stand-in softphone, the part in focus,
        /// started, handed the headset and registered with the softphone; stops the part after.
        /// </summary>
        private static void WithConnectedPart(Action<SimulatedHeadsets, OneXSoftphone> steps)
        {
            using (var headset = new SimulatedHeadsets(Headset))
            using (var softphone = OneXSoftphone.Start())
            {
                var part = new OneXPart();
                // PropertyChanged may fire on another thread. The blocking collection hands the
                // first Connected state to the waiting test thread, and TryTake gives the wait a
                // limit.
                var connected = new BlockingCollection<bool>();
                part.PropertyChanged += (sender, e) =>
                {
                    // Only a change to CurrentIntegrationState that reports Connected counts.
                    // Other property changes and disconnected states are ignored.
                    if (e.PropertyName == "CurrentIntegrationState" && part.CurrentIntegrationState.Connected)
                    {
                        connected.Add(true);
                    }
                };

                // The part is given focus before Start, by setting SoftphoneInFocus to its own Id.
                part.SoftphoneInFocus = part.Id;
                part.Start();
                // The finally stops the part even when an assertion in setup or in the steps
                // fails. The using blocks around it then end the simulator and the softphone.
                try
                {
                    Assert.True(part.IsStarted);
                    // The headset is handed over before waiting for the connection.
                    part.DeviceAdded(HeadsetPaths());

                    Assert.True(connected.TryTake(out _, TimeSpan.FromSeconds(ConnectSeconds)), "the part did not connect to the softphone");
                    Assert.True(softphone.TryWaitFor("received: Register", Timeout));
                    steps(headset, softphone);
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        /// <summary>
        /// The paths of the simulated headset's HID interfaces, as the host hands them over.
        /// </summary>
        private static List<string> HeadsetPaths()
        {
            // A throwaway service provider holds only logging and the USB scanner. Disposing it at
            // the end of the block releases the scanner's services.
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                scanner.StartAsync().GetAwaiter().GetResult();
                try
                {
                    // Single throws if no attached HID device has the serial, or if more than one
                    // has it.
                    var device = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                    // One path is collected for each top-level HID collection of the device, as
                    // the part's DeviceAdded expects.
                    return device.TopLevelCollections.Select(c => c.DevicePath.Value).ToList();
                }
                finally
                {
                    // The scanner is stopped in the finally even when the lookup throws.
                    scanner.Stop();
                }
            }
        }
    }
}
