using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace LyncIntegration.Tests
{
    /// <summary>
    /// Runs the stand-in Lync client (stubs/Microsoft.Lync.Model/Client, lync.exe) on a free loopback
    /// port, points the Lync SDK stand-in of this process at it through LYNC_STANDIN_PORT, and
    /// collects what it prints.
    /// </summary>
    internal sealed class LyncStandIn : IDisposable
    {
        private const string PortVariable = "LYNC_STANDIN_PORT";

        private readonly Process process;
        private readonly BlockingCollection<string> output = new BlockingCollection<string>();

        public LyncStandIn(string arguments)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lync.exe");
            process = Process.Start(new ProcessStartInfo("mono", $"\"{exe}\" --port {port} {arguments}")
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            Task.Run(() =>
            {
                string line;
                while ((line = process.StandardOutput.ReadLine()) != null)
                {
                    output.Add(line);
                }
            });

            WaitFor("listening");
            Environment.SetEnvironmentVariable(PortVariable, port.ToString());
        }

        /// <summary>
        /// Types a command into the stand-in client, as a person at its console would.
        /// </summary>
        public void Type(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until the stand-in prints a line holding the text.
        /// </summary>
        public void WaitFor(string text, int seconds = 20)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            string line;
            while (output.TryTake(out line, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                if (line.Contains(text))
                {
                    return;
                }
            }

            throw new TimeoutException($"The Lync stand-in did not print '{text}'.");
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                Type("quit");
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                }
            }

            process.Dispose();
        }
    }
}
