using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using CytaDor.Tests;

namespace LyncIntegration.Tests
{
    /// <summary>
    /// Runs the stand-in Lync client (stubs/Microsoft.Lync.Model/Client, lync.exe) on a free loopback
    /// port, points the Lync SDK stand-in of this process at it through LYNC_STANDIN_PORT, and
    /// collects what it prints.
    /// </summary>
    internal sealed class LyncStandIn : ConsoleProcess
    {
        private const string PortVariable = "LYNC_STANDIN_PORT";

        public LyncStandIn(string arguments)
            : this(FreePort(), arguments)
        {
        }

        private LyncStandIn(int port, string arguments)
            : base("mono", $"\"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lync.exe")}\" --port {port} {arguments}")
        {
            WaitUntilStarted("listening", TimeSpan.FromSeconds(20));
            Environment.SetEnvironmentVariable(PortVariable, port.ToString());
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
