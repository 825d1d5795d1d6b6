using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CalranexSoftphone;
using CytaDor.Tests;
using DalveRix;
using Microsoft.Win32;
using SharedSoftphoneInfo;
using SoftphoneHost;
using Xunit;

namespace Calranex.Tests
{
    /// <summary>
    /// 021's handset driver, made and called as the Calranex softphone does, against the simulated
    /// headset that the softphone's registry settings name.
    /// </summary>
    public class JalteRiaHandsetTests
    {
        private const string Serial = "70BF92C1A2B3";
        private const string HeadsetName = "Fenlario Test Headset";
        private const string VendorKey = @"Software\Calranex Systems, Inc.";
        private const string CommunicatorKey = VendorKey + @"\Communicator";
        private const string DeviceBridgeClassKey = @"SYSTEM\CurrentControlSet\Control\Class\{AAEE170C-293B-45E8-B17C-49299052AC23}";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public void SoftphoneRingerRingsHeadsetAndHeadsetHookReachesSoftphone()
        {
            using (new SharedInfoFolder())
            using (var simulator = new SimulatedHeadsets($"{HeadsetName}, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            using (new CommunicatorAudioDevice("Headset Earphone (" + HeadsetName + ")"))
            using (var sharedInfo = new SharedSoftphoneInfoManager())
            {
                WithSoftphoneDriver((handset, calls) =>
                {
                    // The driver publishes the headset it selected.
                    var stopwatch = Stopwatch.StartNew();
                    while (sharedInfo.CallControlDeviceName != HeadsetName && stopwatch.Elapsed < Timeout)
                    {
                        Thread.Sleep(100);
                    }
                    Assert.Equal(HeadsetName, sharedInfo.CallControlDeviceName);

                    // The name is published just before the headset is opened, so the ringer is
                    // set again until the headset rings.
                    stopwatch.Restart();
                    bool ringing = false;
                    while (!ringing && stopwatch.Elapsed < Timeout)
                    {
                        handset.SetRingerOn();
                        ringing = simulator.TryWaitFor($"[{Serial}] ring on", TimeSpan.FromSeconds(1));
                    }
                    Assert.True(ringing, "the headset does not ring");

                    simulator.Type($"press hook {Serial}");
                    string call;
                    Assert.True(calls.TryTake(out call, Timeout), "no call reached the softphone");
                    Assert.Equal("HookSwitchUp()", call);
                });
            }
        }

        /// <summary>
        /// The host (examples/SoftphoneHost) with 029 puts the Calranex IP Communicator in focus
        /// once the part has started, so the driver takes the headset's hook without a call.
        /// </summary>
        [Fact]
        public void HostPutsCalranexIPCommunicatorInFocusAndTheHeadsetHookReachesSoftphone()
        {
            using (new SharedInfoFolder())
            using (var simulator = new SimulatedHeadsets($"{HeadsetName}, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            using (new CommunicatorAudioDevice("Headset Earphone (" + HeadsetName + ")"))
            using (new DeviceBridgeInstallation())
            using (var host = new PluginHost(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins"), new StringWriter()))
            {
                WithSoftphoneDriver((handset, calls) =>
                {
                    host.Start();

                    // The driver opens the headset a while after it starts, so the hook is lifted
                    // again until the softphone hears of it.
                    string call = null;
                    var stopwatch = Stopwatch.StartNew();
                    while (call == null && stopwatch.Elapsed < Timeout)
                    {
                        simulator.Type($"press hook {Serial}");
                        simulator.Type($"release hook {Serial}");
                        calls.TryTake(out call, TimeSpan.FromSeconds(1));
                    }
                    host.Stop();
                    Assert.Equal("HookSwitchUp()", call);
                });
            }
        }

        /// <summary>
        /// Offers the softphone's HidDeviceManager, whose calls are collected, and starts the driver's
        /// handset as the softphone does; stops both after the body.
        /// </summary>
        private static void WithSoftphoneDriver(Action<IHidHandset, BlockingCollection<string>> body)
        {
            var calls = new BlockingCollection<string>();
            var deviceManager = new HidDeviceManager(calls.Add);
            DalveRix.Marshal.RegisterActiveObject(deviceManager.GetTransparentProxy(), HidDeviceManager.ProgId);
            IHidHandset handset = new JalteRiaHandset();
            try
            {
                handset.InitDevice();
                handset.StartDevice();
                body(handset, calls);
            }
            finally
            {
                handset.StopDevice();
                DalveRix.Marshal.RevokeActiveObject(HidDeviceManager.ProgId);
            }
        }

        /// <summary>
        /// The device bridge driver class that the softphone's installation leaves (029 starts only
        /// when it is there); removed again if it was not there before.
        /// </summary>
        private sealed class DeviceBridgeInstallation : IDisposable
        {
            private readonly bool keyExisted;

            public DeviceBridgeInstallation()
            {
                using (var existing = Registry.LocalMachine.OpenSubKey(DeviceBridgeClassKey))
                {
                    keyExisted = existing != null;
                }
                using (var key = Registry.LocalMachine.CreateSubKey(DeviceBridgeClassKey))
                {
                    key.SetValue("EnumeratorName", "DeviceBridge");
                    key.Flush();
                }
            }

            public void Dispose()
            {
                if (!keyExisted)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(DeviceBridgeClassKey, false);
                }
            }
        }

        /// <summary>
        /// Sets the softphone's headset audio device in the registry while it runs, then puts back
        /// the value that was there.
        /// </summary>
        private sealed class CommunicatorAudioDevice : IDisposable
        {
            private readonly bool vendorKeyExisted;
            private readonly bool keyExisted;
            private readonly object previous;

            public CommunicatorAudioDevice(string deviceName)
            {
                using (var existing = Registry.CurrentUser.OpenSubKey(VendorKey))
                {
                    vendorKeyExisted = existing != null;
                }
                using (var existing = Registry.CurrentUser.OpenSubKey(CommunicatorKey))
                {
                    keyExisted = existing != null;
                }
                using (var key = Registry.CurrentUser.CreateSubKey(CommunicatorKey))
                {
                    previous = key.GetValue("AudioHeadsetDevice");
                    key.SetValue("AudioHeadsetDevice", deviceName);
                    key.Flush();
                }
            }

            public void Dispose()
            {
                if (!keyExisted)
                {
                    Registry.CurrentUser.DeleteSubKeyTree(vendorKeyExisted ? CommunicatorKey : VendorKey, false);
                    return;
                }
                using (var key = Registry.CurrentUser.CreateSubKey(CommunicatorKey))
                {
                    if (previous == null)
                    {
                        key.DeleteValue("AudioHeadsetDevice", false);
                    }
                    else
                    {
                        key.SetValue("AudioHeadsetDevice", previous);
                    }
                    key.Flush();
                }
            }
        }
    }
}
