using System;
using System.IO;

namespace CytaDor.Tests
{
    /// <summary>
    /// Runs the headset simulator (stubs/HeadsetSimulator, built with the library) with the given
    /// device list lines on a socket of its own, and points the Windows Runtime stand-in of this
    /// process at it through HEADSET_SIM_SOCKET for as long as it runs. Commands are typed into it
    /// and its output waited for as with any console stand-in.
    /// </summary>
    public sealed class SimulatedHeadsets : ConsoleProcess
    {
        private const string SocketVariable = "HEADSET_SIM_SOCKET";

        private readonly string directory;
        private readonly string previousSocket;

        /// <param name="devices">Lines of the simulator's device list: name, VID, PID, DFU PID,
        /// serial, firmware version, usb|ble, GN protocol yes|no.</param>
        public SimulatedHeadsets(params string[] devices)
            : this(SimulatorPath(), DeviceListFolder(devices))
        {
        }

        private SimulatedHeadsets(string simulator, string directory)
            : base(simulator, $"--devices \"{Path.Combine(directory, "devices.txt")}\" --socket \"{Path.Combine(directory, "sim.sock")}\"")
        {
            this.directory = directory;
            previousSocket = Environment.GetEnvironmentVariable(SocketVariable);
            WaitUntilStarted("listening", TimeSpan.FromSeconds(10));
            Environment.SetEnvironmentVariable(SocketVariable, Path.Combine(directory, "sim.sock"));
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable(SocketVariable, previousSocket);
            try
            {
                base.Dispose();
            }
            finally
            {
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

        private static string DeviceListFolder(string[] devices)
        {
            var directory = Path.Combine(Path.GetTempPath(), "hs-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(directory);
            File.WriteAllLines(Path.Combine(directory, "devices.txt"), devices);
            return directory;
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
