// Shared by the vendor-library stand-ins (PanaCastAPI, BluecorePsKeyApi, ConexantFwuWrapper, VcpSdkCmd):
// the requests they send to the headset simulator (stubs/HeadsetSimulator) over the Unix socket that
// HEADSET_SIM_SOCKET names: LIST for the present devices, SET to change a device after an update.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Windows.Simulation;

namespace HeadsetSimulation
{
    internal sealed class SimulatedDevice
    {
        public string Name { get; set; }
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public int DfuProductId { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }
        public bool InDfuMode => DfuProductId != 0 && ProductId == DfuProductId;
    }

    internal static class HeadsetSimulatorClient
    {
        private static string SocketPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("HEADSET_SIM_SOCKET");
                return string.IsNullOrEmpty(path) ? "/tmp/headset-sim.sock" : path;
            }
        }

        /// <summary>
        /// The present devices; none when the simulator is not running.
        /// </summary>
        public static IReadOnlyList<SimulatedDevice> List()
        {
            var devices = new List<SimulatedDevice>();
            string reply;
            try
            {
                reply = Request("LIST");
            }
            catch (SocketException)
            {
                return devices;
            }

            foreach (var line in reply.Split('\n'))
            {
                // "DEV\t<name>\t<vid>\t<pid>\t<dfupid>\t<serial>\t<fw>\t<transport>\t<yes|no>"
                var f = line.Split('\t');
                if (f.Length < 7 || f[0] != "DEV")
                {
                    continue;
                }

                devices.Add(new SimulatedDevice
                {
                    Name = f[1],
                    VendorId = ParseId(f[2]),
                    ProductId = ParseId(f[3]),
                    DfuProductId = ParseId(f[4]),
                    SerialNumber = f[5],
                    FirmwareVersion = f[6],
                });
            }

            return devices;
        }

        /// <summary>
        /// SET request: "fw" installs a version and restarts the device, "serial" changes its
        /// serial number, "dfu" enters (1) or leaves (0) DFU mode.
        /// </summary>
        public static bool Set(string serialNumber, string field, string value)
        {
            return Request($"SET\t{serialNumber}\t{field}\t{value}").StartsWith("OK", StringComparison.Ordinal);
        }

        private static string Request(string line)
        {
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                socket.Connect(new UnixEndPoint(SocketPath));
                using (var stream = new NetworkStream(socket, false))
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                {
                    var request = Encoding.UTF8.GetBytes(line + "\n");
                    stream.Write(request, 0, request.Length);
                    return reader.ReadToEnd();
                }
            }
        }

        private static int ParseId(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
