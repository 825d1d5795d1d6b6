// Shared by the vendor wrapper stand-ins (DfuEngineWrapper, SitelHidFwuWrapper, MxUvcFwuWrapper,
// ConexantFwuWrapper, PanaCastAPI, BluecorePsKeyApi), VcpSdkCmd and the Windows Runtime stand-in
// (its Bluetooth devices): what they ask the headset simulator (stubs/HeadsetSimulator) in place of
// the USB device the vendor library drives, over the Unix socket that HEADSET_SIM_SOCKET names.
// LIST finds the device by its USB ids; SET gives it the firmware an update wrote.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace HeadsetSimulation
{
    /// <summary>
    /// A present device of the simulator's list.
    /// </summary>
    internal sealed class SimulatedDevice
    {
        public string Name { get; set; }

        public int VendorId { get; set; }

        /// <summary>
        /// The product id the device has now: its DFU product id while it is in firmware update mode.
        /// </summary>
        public int ProductId { get; set; }

        public int DfuProductId { get; set; }

        public string SerialNumber { get; set; }

        public string FirmwareVersion { get; set; }

        /// <summary>
        /// "usb", "ble" (Bluetooth LE) or "bt" (Bluetooth Classic).
        /// </summary>
        public string Transport { get; set; }

        public bool SupportsGnProtocol { get; set; }

        public bool IsUsb => Transport == "usb";

        public bool InFirmwareUpdateMode => DfuProductId != 0 && ProductId == DfuProductId;
    }

    internal static class HeadsetSimulatorClient
    {
        private const string SocketVariable = "HEADSET_SIM_SOCKET";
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
                // Reply: "DEV\t<name>\t<vid>\t<pid>\t<dfupid>\t<serial>\t<fw>\t<transport>\t<yes|no>" lines, then "END".
                foreach (var line in Request("LIST"))
                {
                    var fields = line.Split('\t');
                    if (fields.Length < 8 || fields[0] != "DEV")
                    {
                        continue;
                    }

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
            }
            catch (Exception e) when (e is SocketException || e is IOException || e is FormatException)
            {
                // No simulator, or a reply that names no device: no devices.
            }

            return devices;
        }

        /// <summary>
        /// The present USB device with these ids (product id as it is now), if there is one.
        /// </summary>
        public static SimulatedDevice Find(int vendorId, int productId) =>
            List().FirstOrDefault(device => device.IsUsb && device.VendorId == vendorId && device.ProductId == productId);

        public static SimulatedDevice Find(string serialNumber) =>
            List().FirstOrDefault(device => string.Equals(device.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));

        /// <summary>
        /// The device installs firmware of this version and restarts (gone after 1 s, back after
        /// 3 s), in normal mode. False when the simulator does not know the device.
        /// </summary>
        public static bool InstallFirmware(string serialNumber, string version) => Set(serialNumber, "fw", version);

        /// <summary>
        /// The device runs firmware of this version from now on, without a restart. False when the
        /// simulator does not know the device.
        /// </summary>
        public static bool SetFirmwareVersion(string serialNumber, string version) => Set(serialNumber, "version", version);

        public static bool Set(string serialNumber, string what, string value)
        {
            try
            {
                return Request("SET\t" + serialNumber + "\t" + what + "\t" + value).FirstOrDefault() == "OK";
            }
            catch (Exception e) when (e is SocketException || e is IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends one request line and reads the reply lines up to "END" or the end of the connection.
        /// </summary>
        private static List<string> Request(string line)
        {
            var lines = new List<string>();
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                socket.Connect(new UnixEndPoint(SocketPath));
                using (var stream = new NetworkStream(socket, ownsSocket: false))
                using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
                {
                    var request = Encoding.UTF8.GetBytes(line + "\n");
                    stream.Write(request, 0, request.Length);

                    string reply;
                    while ((reply = reader.ReadLine()) != null && reply != "END")
                    {
                        lines.Add(reply);
                    }
                }
            }

            return lines;
        }

        /// <summary>
        /// Decimal, or hex with a 0x prefix, as strtoul reads them.
        /// </summary>
        private static int ParseId(string text)
        {
            text = text.Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
                ? int.Parse(text.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)
                : int.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
