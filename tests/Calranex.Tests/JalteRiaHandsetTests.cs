using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Threading;
using CalranexSoftphone;
using DalveRix;
using Microsoft.Win32;
using SharedSoftphoneInfo;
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
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

        [Fact]
        public void SoftphoneRingerRingsHeadsetAndHeadsetHookReachesSoftphone()
        {
            using (new SharedInfoFolder())
            using (var simulator = new HeadsetSimulator($"{HeadsetName}, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            using (new CommunicatorAudioDevice("Headset Earphone (" + HeadsetName + ")"))
            using (var sharedInfo = new SharedSoftphoneInfoManager())
            {
                var calls = new BlockingCollection<string>();
                var deviceManager = new HidDeviceManager(calls.Add);
                DalveRix.Marshal.RegisterActiveObject(deviceManager.GetTransparentProxy(), HidDeviceManager.ProgId);
                IHidHandset handset = new JalteRiaHandset();
                try
                {
                    handset.InitDevice();
                    handset.StartDevice();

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
                        ringing = simulator.WaitForOutput($"[{Serial}] ring on", TimeSpan.FromSeconds(1));
                    }
                    Assert.True(ringing, "the headset does not ring");

                    simulator.Command($"press hook {Serial}");
                    string call;
                    Assert.True(calls.TryTake(out call, Timeout), "no call reached the softphone");
                    Assert.Equal("HookSwitchUp()", call);
                }
                finally
                {
                    handset.StopDevice();
                    DalveRix.Marshal.RevokeActiveObject(HidDeviceManager.ProgId);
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

        /// <summary>
        /// Runs stubs/HeadsetSimulator with the given device list lines on a socket of its own, and
        /// points the native shim of this process at it through HEADSET_SIM_SOCKET while it runs.
        /// </summary>
        private sealed class HeadsetSimulator : IDisposable
        {
            private const string SocketVariable = "HEADSET_SIM_SOCKET";

            private readonly Process process;
            private readonly string directory;
            private readonly string previousSocket;
            private readonly BlockingCollection<string> output = new BlockingCollection<string>();

            public HeadsetSimulator(params string[] devices)
            {
                directory = Path.Combine(Path.GetTempPath(), "hs-" + Guid.NewGuid().ToString("N").Substring(0, 12));
                Directory.CreateDirectory(directory);
                var deviceList = Path.Combine(directory, "devices.txt");
                File.WriteAllLines(deviceList, devices);
                var socket = Path.Combine(directory, "sim.sock");

                process = Process.Start(new ProcessStartInfo(SimulatorPath(), $"--devices \"{deviceList}\" --socket \"{socket}\"")
                {
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                });

                var line = process.StandardOutput.ReadLine();
                if (line == null || !line.Contains("listening"))
                {
                    Dispose();
                    throw new InvalidOperationException($"The headset simulator did not start: {line}");
                }

                var reader = process.StandardOutput;
                new Thread(() =>
                {
                    string text;
                    while ((text = reader.ReadLine()) != null)
                    {
                        output.Add(text);
                    }
                }) { IsBackground = true }.Start();

                previousSocket = Environment.GetEnvironmentVariable(SocketVariable);
                Environment.SetEnvironmentVariable(SocketVariable, socket);
            }

            public void Command(string line)
            {
                process.StandardInput.WriteLine(line);
                process.StandardInput.Flush();
            }

            public bool WaitForOutput(string text, TimeSpan timeout)
            {
                var stopwatch = Stopwatch.StartNew();
                string line;
                while (output.TryTake(out line, timeout - stopwatch.Elapsed > TimeSpan.Zero ? timeout - stopwatch.Elapsed : TimeSpan.Zero))
                {
                    if (line.Contains(text))
                    {
                        return true;
                    }
                }
                return false;
            }

            public void Dispose()
            {
                Environment.SetEnvironmentVariable(SocketVariable, previousSocket);
                try
                {
                    if (!process.HasExited)
                    {
                        Command("quit");
                        if (!process.WaitForExit(5000))
                        {
                            process.Kill();
                        }
                    }
                }
                finally
                {
                    process.Dispose();
                    Directory.Delete(directory, true);
                }
            }

            private static string SimulatorPath()
            {
                for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var path = Path.Combine(dir.FullName, "stubs", "HeadsetSimulator", "out", "headset-sim");
                    if (File.Exists(path))
                    {
                        return path;
                    }
                }

                throw new FileNotFoundException("stubs/HeadsetSimulator/out/headset-sim was not found; building the CytaDor library makes it.");
            }
        }
    }
}
