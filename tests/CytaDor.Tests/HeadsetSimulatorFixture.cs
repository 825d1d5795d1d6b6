using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace CytaDor.Tests
{
    /// <summary>
    /// Runs the simulated headset (stubs/HeadsetSimulator) for the tests of one collection, on a
    /// socket of its own that the win32 stand-in finds through HEADSET_SIM_SOCKET.
    /// </summary>
    public sealed class HeadsetSimulatorFixture : IDisposable
    {
        public const string Devices =
            "Fenlario Engage 50, 0x0B0E, 0x4001, 0x4002, 00003D733C6F0F, 2.3.0, usb, yes, fwu=13\n" +
            "Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, 70BF92C1A2B3, 1.8.1, usb, yes, fwu=13\n";

        private readonly Process process;

        public HeadsetSimulatorFixture()
        {
            var root = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "CydaZo.sln")))
            {
                root = Path.GetDirectoryName(root);
            }

            var folder = Path.Combine(Path.GetTempPath(), "headset-sim-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var deviceFile = Path.Combine(folder, "devices.txt");
            File.WriteAllText(deviceFile, Devices);
            var socket = Path.Combine(folder, "sim.sock");
            Environment.SetEnvironmentVariable("HEADSET_SIM_SOCKET", socket);

            process = Process.Start(new ProcessStartInfo(
                Path.Combine(root, "stubs", "HeadsetSimulator", "out", "headset-sim"),
                $"--devices \"{deviceFile}\" --socket \"{socket}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) Output.WriteLine(e.Data); };
            process.BeginOutputReadLine();

            for (var i = 0; i < 100 && !File.Exists(socket); i++)
            {
                Thread.Sleep(50);
            }
        }

        public StringWriter Output { get; } = new StringWriter();

        /// <summary>
        /// Types a command into the simulator, as a person at its console would.
        /// </summary>
        public void Type(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }

    [CollectionDefinition("Headset simulator")]
    public class HeadsetSimulatorCollection : ICollectionFixture<HeadsetSimulatorFixture>
    {
    }
}
