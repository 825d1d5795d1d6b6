using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CytaDor.Tests;

namespace GaldeviaOneXIntegration.Tests
{
    /// <summary>
    /// The stand-in one-X softphone (stubs/GaldeviaHeadsetInterface/out/onexcui, a process named as
    /// 001 looks for it) on a free loopback port, which GALDEVIA_SOFTPHONE_PORT hands to the stand-in
    /// COM object in this process.
    /// </summary>
    internal sealed class OneXSoftphone : ConsoleProcess
    {
        /// <summary>
        /// The port goes into this variable only once the child is listening, so a reader in this
        /// process never sees a port with nothing behind it.
        /// </summary>
        private const string PortVariable = "GALDEVIA_SOFTPHONE_PORT";

        private OneXSoftphone(int port)
            : base(RepoFile("stubs", "GaldeviaHeadsetInterface", "out", "onexcui"), "--port " + port)
        {
            // This blocks for up to 10 s until the child's output shows "listening".
            WaitUntilStarted("listening", TimeSpan.FromSeconds(10));
            Environment.SetEnvironmentVariable(PortVariable, port.ToString());
        }

        public static OneXSoftphone Start()
        {
            // Binding port 0 lets the operating system pick a free port. The listener is stopped
            // at once so the child can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return new OneXSoftphone(port);
        }

        private static string RepoFile(params string[] parts)
        {
            // The search walks from the base directory up to the file-system root. The first
            // directory containing the relative path wins, so the file is found from any build
            // output depth.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var path = Path.Combine(dir.FullName, Path.Combine(parts));
                if (File.Exists(path))
                {
                    return path;
                }
            }
            // Reaching the root without a match ends in FileNotFoundException, and its message
            // names the relative path.
            throw new FileNotFoundException(string.Join("/", parts) + " was not found; building its project makes it.");
        }
    }
}
