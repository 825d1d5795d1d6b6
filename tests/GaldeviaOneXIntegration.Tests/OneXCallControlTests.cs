using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceScanning;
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
        // GaldeviaClient registers on its first retry tick, 10 s after Start.
        private const int ConnectSeconds = 20;

        [Fact]
        public void IncomingCallRingsHeadset()
        {
            using (var headset = HeadsetSimulator.Start())
            using (var softphone = OneXSoftphone.Start())
            {
                var part = StartConnected(softphone);
                try
                {
                    softphone.Command("incoming");
                    Assert.True(headset.WaitFor("ringer on"), "the headset does not ring");

                    softphone.Command("end 1");
                    Assert.True(headset.WaitFor("ringer off"), "the headset rings on");
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        [Fact]
        public void HookButtonAnswersCall()
        {
            using (var headset = HeadsetSimulator.Start())
            using (var softphone = OneXSoftphone.Start())
            {
                var part = StartConnected(softphone);
                try
                {
                    softphone.Command("incoming");
                    Assert.True(headset.WaitFor("ringer on"), "the headset does not ring");

                    headset.Command("press hook");
                    Assert.True(softphone.WaitFor("received: AnswerCall 1"), "no AnswerCall");
                    Assert.True(headset.WaitFor("off-hook LED on"), "the headset is not off hook");

                    headset.Command("release hook");
                    Assert.True(softphone.WaitFor("received: HangupCall 1"), "no HangupCall");
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        [Fact]
        public void SessionEndedReturnsHeadsetToIdle()
        {
            using (var headset = HeadsetSimulator.Start())
            using (var softphone = OneXSoftphone.Start())
            {
                var part = StartConnected(softphone);
                try
                {
                    softphone.Command("incoming");
                    Assert.True(headset.WaitFor("ringer on"), "the headset does not ring");
                    headset.Command("press hook");
                    Assert.True(headset.WaitFor("off-hook LED on"), "the call is not answered on the headset");

                    softphone.Command("end 1");
                    Assert.True(headset.WaitFor("off-hook LED off"), "the headset stays off hook");
                    headset.Command("release hook");
                }
                finally
                {
                    part.Stop();
                }
            }
        }

        /// <summary>
        /// Sets the part in focus, starts it, hands it the simulated headset and waits until it has
        /// registered with the softphone.
        /// </summary>
        private static OneXPart StartConnected(OneXSoftphone softphone)
        {
            var part = new OneXPart();
            var connected = new BlockingCollection<bool>();
            part.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == "CurrentIntegrationState" && part.CurrentIntegrationState.Connected)
                {
                    connected.Add(true);
                }
            };

            part.SoftphoneInFocus = part.Id;
            part.Start();
            Assert.True(part.IsStarted);
            part.DeviceAdded(HeadsetPaths());

            Assert.True(connected.TryTake(out _, TimeSpan.FromSeconds(ConnectSeconds)), "the part did not connect to the softphone");
            Assert.True(softphone.WaitFor("received: Register"));
            return part;
        }

        /// <summary>
        /// The paths of the simulated headset's HID interfaces, as the host hands them over.
        /// </summary>
        private static List<string> HeadsetPaths()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                scanner.StartAsync().GetAwaiter().GetResult();
                try
                {
                    var device = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == HeadsetSimulator.Serial);
                    return device.TopLevelCollections.Select(c => c.DevicePath.Value).ToList();
                }
                finally
                {
                    scanner.Stop();
                }
            }
        }
    }
}
