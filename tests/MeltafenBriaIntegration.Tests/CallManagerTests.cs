/*
 * Runs one end-to-end call flow. A simulated headset and a BriaApi.exe process are started,
 * HeadsetProvider is given the headset's device paths as found by the USB scanner, and BriaClient
 * connects to the API process. Commands typed into each process then drive a call. An incoming
 * call must make the simulator report the ring, and a hook press must make the API process log an
 * answer request for call 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.Tests;
using Microsoft.Extensions.DependencyInjection;
using PrineFen;
using Xunit;

namespace MeltafenBriaIntegration.Tests
{
    public class CallManagerTests
    {
        private const string Serial = "70BF92C1A2B3";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        /// <summary>
        /// The headset provider hands the simulated headset to CallManager and the Bria client
        /// connects to the stand-in Bria API (which points the registry override at itself): an
        /// incoming call rings the headset, and the hook button sends the answer request for it.
        /// </summary>
        [Fact]
        public void IncomingCallRingsHeadsetAndHookButtonSendsAnswerRequest()
        {
            // The device line uses the same Serial that AttachedHeadsetPaths matches on, so the
            // scanner lookup finds this headset.
            using (var simulator = new SimulatedHeadsets($"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            using (var bria = new ConsoleProcess("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BriaApi.exe")}\" --port 0"))
            {
                // With port 0 the API process picks its own port; waiting for its listening line
                // keeps the client from connecting before it is up.
                bria.WaitFor("listening on ws://127.0.0.1:", Timeout);

                var headsetProvider = new HeadsetProvider(msg => { });
                headsetProvider.IsInFocus = true;
                headsetProvider.Start();
                headsetProvider.DeviceAdded(AttachedHeadsetPaths());
                var devices = headsetProvider.availableDevices.ToList();

                var statuses = new BlockingCollection<string>();
                var briaClient = new BriaClient(statuses.Add);
                briaClient.OnAudioDeviceStatusUpdate += (sender, e) => { };
                briaClient.OnSoftphoneNameUpdate += (sender, e) => { };
                try
                {
                    briaClient.Connect(IntPtr.Zero);
                    string status;
                    // Other status strings may come before CONNECTED. Each is taken with its own
                    // 15 s wait, and the first wait that times out fails the test.
                    do
                    {
                        Assert.True(statuses.TryTake(out status, Timeout), "the Bria client did not connect");
                    } while (status != BriaClient.CONNECTED);
                    // The client's audio device message must reach the API process before the
                    // incoming call is typed.
                    bria.WaitFor("<type>audioDevices</type>", Timeout);

                    bria.Type("incoming 5551234 Alice Example");
                    simulator.WaitFor("ring on", Timeout);

                    simulator.Type($"press hook {Serial}");
                    bria.WaitFor("GET /answer", Timeout);
                    // The answer request must carry call id 1, the only call this test started.
                    bria.WaitFor("<callId>1</callId>", Timeout);
                }
                finally
                {
                    // Runs even when an assertion fails, before the using blocks end both
                    // processes. The client is disconnected first, then the provider is stopped,
                    // then each listed device is disposed.
                    briaClient.Disconnect();
                    headsetProvider.Stop(false);
                    devices.ForEach(device => device.Dispose());
                }
            }
        }

        /// <summary>
        /// The device paths the host hands the plug-in for the simulated headset, as the USB
        /// scanner reports it.
        /// </summary>
        private static List<string> AttachedHeadsetPaths()
        {
            using (var services = new ServiceCollection().AddLogging().AddUsbDeviceScanner().BuildServiceProvider())
            {
                var scanner = services.GetRequiredService<IUsbDeviceScanner>();
                scanner.StartAsync().GetAwaiter().GetResult();
                try
                {
                    // Single throws if no device, or more than one, has this serial, so a second
                    // device with the same serial fails the test here.
                    UsbHidDeviceInfo device = scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                    return device.TopLevelCollections.Select(c => c.DevicePath.Value).ToList();
                }
                finally
                {
                    // In finally so the scanner is stopped even when Single throws.
                    scanner.Stop();
                }
            }
        }
    }
}
