using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace GaldeviaOneXIntegration.Tests
{
    /// <summary>
    /// A stand-in process driven through stdin whose output lines are collected.
    /// </summary>
    internal class StandInProcess : IDisposable
    {
        private readonly Process process;
        private readonly BlockingCollection<string> lines = new BlockingCollection<string>();

        public StandInProcess(string path, string arguments)
        {
            process = Process.Start(new ProcessStartInfo(path, arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            var output = process.StandardOutput;
            new Thread(() =>
            {
                string line;
                while ((line = output.ReadLine()) != null)
                {
                    lines.Add(line);
                }
            }) { IsBackground = true }.Start();
        }

        public void Command(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits for an output line containing the text; lines before it are dropped.
        /// </summary>
        public bool WaitFor(string text, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            string line;
            while (lines.TryTake(out line, Remaining(deadline)))
            {
                if (line.Contains(text))
                {
                    return true;
                }
            }
            return false;
        }

        private static TimeSpan Remaining(DateTime deadline)
        {
            var left = deadline - DateTime.UtcNow;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }

        public virtual void Dispose()
        {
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
            }
        }

        internal static string RepoFile(params string[] parts)
        {
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, Path.Combine(parts));
                if (File.Exists(path))
                {
                    return path;
                }
            }
            throw new FileNotFoundException(string.Join("/", parts) + " was not found; building its project makes it.");
        }
    }

    /// <summary>
    /// stubs/HeadsetSimulator with one headset on a socket of its own, which HEADSET_SIM_SOCKET
    /// points this process's native shim at while it runs.
    /// </summary>
    internal sealed class HeadsetSimulator : StandInProcess
    {
        public const string Serial = "70BF92C1A2B3";
        private const string SocketVariable = "HEADSET_SIM_SOCKET";
        private readonly string directory;
        private readonly string previousSocket;

        private HeadsetSimulator(string directory)
            : base(RepoFile("stubs", "HeadsetSimulator", "out", "headset-sim"),
                   $"--devices \"{Path.Combine(directory, "devices.txt")}\" --socket \"{Path.Combine(directory, "sim.sock")}\"")
        {
            this.directory = directory;
            if (!WaitFor("listening"))
            {
                throw new InvalidOperationException("The headset simulator did not start.");
            }
            previousSocket = Environment.GetEnvironmentVariable(SocketVariable);
            Environment.SetEnvironmentVariable(SocketVariable, Path.Combine(directory, "sim.sock"));
        }

        public static HeadsetSimulator Start()
        {
            var directory = Path.Combine(Path.GetTempPath(), "hs-" + Guid.NewGuid().ToString("N").Substring(0, 12));
            Directory.CreateDirectory(directory);
            File.WriteAllText(Path.Combine(directory, "devices.txt"),
                $"Fenlario Test Headset, 0x0B0E, 0x24A0, 0x24A1, {Serial}, 1.8.1, usb, yes\n");
            return new HeadsetSimulator(directory);
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable(SocketVariable, previousSocket);
            base.Dispose();
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// The stand-in one-X softphone (stubs/GaldeviaHeadsetInterface/out/onexcui, a process named as
    /// 001 looks for it) on a free loopback port, which GALDEVIA_SOFTPHONE_PORT hands to the stand-in
    /// COM object in this process.
    /// </summary>
    internal sealed class OneXSoftphone : StandInProcess
    {
        private const string PortVariable = "GALDEVIA_SOFTPHONE_PORT";

        private OneXSoftphone(int port)
            : base(RepoFile("stubs", "GaldeviaHeadsetInterface", "out", "onexcui"), "--port " + port)
        {
            if (!WaitFor("listening"))
            {
                throw new InvalidOperationException("The one-X softphone stand-in did not start.");
            }
            Environment.SetEnvironmentVariable(PortVariable, port.ToString());
        }

        public static OneXSoftphone Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new OneXSoftphone(port);
        }
    }
}
