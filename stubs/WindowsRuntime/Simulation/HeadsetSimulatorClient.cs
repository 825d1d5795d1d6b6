// Part of the Windows Runtime stand-in: asks the headset simulator (stubs/HeadsetSimulator), over
// the Unix socket that HEADSET_SIM_SOCKET names, which devices are present. The same LIST request
// serves the native shim of stubs/win32.
using HeadsetSimulation;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace Windows.Simulation
{
    /// <summary>
    /// A device of the simulator's list.
    /// </summary>
    internal sealed class SimulatedDevice
    {
        public string Name { get; set; }
        public ushort VendorId { get; set; }
        public ushort ProductId { get; set; }
        public ushort DfuProductId { get; set; }
        public string SerialNumber { get; set; }
        public string FirmwareVersion { get; set; }

        /// <summary>
        /// "usb", "ble" (Bluetooth LE) or "bt" (Bluetooth Classic).
        /// </summary>
        public string Transport { get; set; }

        public bool SupportsGnProtocol { get; set; }
    }

    internal static class HeadsetSimulatorClient
    {
        public const string SocketVariable = "HEADSET_SIM_SOCKET";
        private const string DefaultSocketPath = "/tmp/headset-sim.sock";

        public static string SocketPath
        {
            get
            {
                var path = Environment.GetEnvironmentVariable(SocketVariable);
                return string.IsNullOrEmpty(path) ? DefaultSocketPath : path;
            }
        }

        /// <summary>
        /// The present devices; none when the simulator is not running.
        /// </summary>
        public static IReadOnlyList<SimulatedDevice> List()
        {
            var devices = new List<SimulatedDevice>();
            try
            {
                using (var socket = Connect())
                using (var stream = new NetworkStream(socket, ownsSocket: false))
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                {
                    var request = Encoding.ASCII.GetBytes("LIST\n");
                    stream.Write(request, 0, request.Length);

                    // Reply: "DEV\t<name>\t<vid>\t<pid>\t<dfupid>\t<serial>\t<fw>\t<transport>\t<yes|no>"
                    // lines, then "END".
                    string line;
                    while ((line = reader.ReadLine()) != null && line != "END")
                    {
                        var fields = line.Split('\t');
                        if (fields.Length < 8 || fields[0] != "DEV")
                        {
                            continue;
                        }

                        try
                        {
                            devices.Add(new SimulatedDevice
                            {
                                Name = fields[1],
                                VendorId = ParseId(fields[2]),
                                ProductId = ParseId(fields[3]),
                                DfuProductId = ParseId(fields[4]),
                                SerialNumber = fields[5],
                                FirmwareVersion = fields[6],
                                Transport = fields[7],
                                SupportsGnProtocol = fields.Length < 9 || fields[8] != "no",
                            });
                        }
                        catch (Exception e) when (e is FormatException || e is OverflowException)
                        {
                            // A line with a malformed id describes no device.
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // No simulator: no devices.
            }
            catch (IOException)
            {
            }

            return devices;
        }

        private static Socket Connect()
        {
            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            try
            {
                socket.Connect(new UnixEndPoint(SocketPath));
                return socket;
            }
            catch
            {
                socket.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Decimal, or hex with a 0x prefix, as strtoul reads them.
        /// </summary>
        private static ushort ParseId(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? ushort.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : ushort.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
