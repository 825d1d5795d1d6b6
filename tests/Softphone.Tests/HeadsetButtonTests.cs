using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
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
            using (var simulator = new HeadsetSimulator(
                $"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes"))
            {
                var deviceInfo = AttachedHeadset();
                using (var device = TelephonyDeviceFactory.CreateInstance(deviceInfo))
                {
                    Assert.NotNull(device);
                    Assert.True(device.IsHookStateSupported);

                    var hookEvents = new BlockingCollection<bool?>();
                    device.ButtonInput += (sender, e) =>
                    {
                        if (e.Button == ButtonId.HookSwitch)
                        {
                            hookEvents.Add(e.Value);
                        }
                    };

                    simulator.Command($"press hook {Serial}");

                    bool? offHook;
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
                    return scanner.AttachedHidDevices.Single(d => d.SerialNumber.Value == Serial);
                }
                finally
                {
                    scanner.Stop();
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

                // The first line tells that it listens; later output must not fill the pipe.
                var line = process.StandardOutput.ReadLine();
                if (line == null || !line.Contains("listening"))
                {
                    Dispose();
                    throw new InvalidOperationException($"The headset simulator did not start: {line}");
                }

                var output = process.StandardOutput;
                new Thread(() => { while (output.ReadLine() != null) { } }) { IsBackground = true }.Start();

                previousSocket = Environment.GetEnvironmentVariable(SocketVariable);
                Environment.SetEnvironmentVariable(SocketVariable, socket);
            }

            public void Command(string line)
            {
                process.StandardInput.WriteLine(line);
                process.StandardInput.Flush();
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
