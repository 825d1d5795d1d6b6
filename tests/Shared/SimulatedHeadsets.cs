using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace CytaDor.Tests
{
    /// <summary>
    /// Runs the headset simulator (stubs/HeadsetSimulator, built with the library) with the given
    /// device list lines on a socket of its own, and points the Windows Runtime stand-in of this
    /// process at it through HEADSET_SIM_SOCKET for as long as it runs.
    /// </summary>
    public sealed class SimulatedHeadsets : IDisposable
    {
        private const string SocketVariable = "HEADSET_SIM_SOCKET";

        private readonly Process process;
        private readonly string directory;
        private readonly string previousSocket;

        /// <param name="devices">Lines of the simulator's device list: name, VID, PID, DFU PID,
        /// serial, firmware version, usb|ble, GN protocol yes|no.</param>
        public SimulatedHeadsets(params string[] devices)
        {
            var simulator = SimulatorPath();
            directory = Path.Combine(Path.GetTempPath(), "hs-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(directory);
            var deviceList = Path.Combine(directory, "devices.txt");
            File.WriteAllLines(deviceList, devices);
            var socket = Path.Combine(directory, "sim.sock");
            previousSocket = Environment.GetEnvironmentVariable(SocketVariable);

            var startInfo = new ProcessStartInfo(simulator, $"--devices \"{deviceList}\" --socket \"{socket}\"")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            process = Process.Start(startInfo);

            // The first line tells that it listens.
            var line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                Dispose();
                throw new InvalidOperationException($"The headset simulator did not start: {line}");
            }

            // Its later output is not needed, but must not fill the pipe.
            Task.Run(() => process.StandardOutput.ReadToEnd());

            Environment.SetEnvironmentVariable(SocketVariable, socket);
        }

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
            Environment.SetEnvironmentVariable(SocketVariable, previousSocket);
            try
            {
                if (!process.HasExited)
                {
                    process.StandardInput.WriteLine("quit");
                    process.StandardInput.Flush();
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

        /// <summary>
        /// A socket path where no simulator listens.
        /// </summary>
        public static IDisposable None()
        {
            var previous = Environment.GetEnvironmentVariable(SocketVariable);
            Environment.SetEnvironmentVariable(SocketVariable, Path.Combine(Path.GetTempPath(), "no-headset-sim-" + Guid.NewGuid().ToString("N")));
            return new Restore(() => Environment.SetEnvironmentVariable(SocketVariable, previous));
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

        private sealed class Restore : IDisposable
        {
            private readonly Action action;

            public Restore(Action action)
            {
                this.action = action;
            }

            public void Dispose() => action();
        }
    }
}
