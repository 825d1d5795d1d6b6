// Stand-in for the VS3K system behind VcpSdkCmd.exe (see Program.cs): one simulated VS3K device of
// the headset simulator is a Center of Room (CoR) and a Front of Room (FoR) node joined by an
// HDBaseT link. Each node has a firmware bank (1) and an UPT bank (2); the CoR holds the ITE EPROM.
// The flash content outlives one run of the tool, so it is kept in a file beside the simulator's
// socket (one per device serial number); the simulator's firmware version of the device is its
// system firmware version, which a node reset sets there (the device restarts).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using HeadsetSimulation;

namespace VcpSdkCmd
{
    /// <summary>
    /// What one flash bank holds: the image's version and the MD5 of the bytes written, or nothing
    /// when it is erased.
    /// </summary>
    internal sealed class FlashBank
    {
        public string Version { get; set; }

        public string Hash { get; set; }

        public bool IsErased => Hash == null;

        public void Erase()
        {
            Version = null;
            Hash = null;
        }
    }

    internal sealed class Vs3kNode
    {
        public Vs3kNode(string role)
        {
            Role = role;
        }

        public string Role { get; }

        public string Mac { get; set; }

        /// <summary>
        /// The firmware the node runs; null when it started from an erased bank and waits in ROM.
        /// </summary>
        public string Running { get; set; }

        public bool AutoLppf { get; set; } = true;

        public FlashBank FirmwareBank { get; } = new FlashBank();

        public FlashBank UptBank { get; } = new FlashBank();

        public FlashBank Bank(int number) => number == Vs3kSystem.FirmwareBankNumber ? FirmwareBank
            : number == Vs3kSystem.UptBankNumber ? UptBank
            : null;
    }

    internal sealed class Vs3kSystem
    {
        public const int FirmwareBankNumber = 1;
        public const int UptBankNumber = 2;

        private Vs3kSystem(string serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public string SerialNumber { get; }

        /// <summary>
        /// The system firmware version the simulator was last told.
        /// </summary>
        public string SystemVersion { get; set; }

        public Vs3kNode Cor { get; } = new Vs3kNode("CoR");

        public Vs3kNode For { get; } = new Vs3kNode("FoR");

        /// <summary>
        /// The HDBaseT link was forced to Active mode (until the next reset).
        /// </summary>
        public bool ActiveLink { get; set; }

        /// <summary>
        /// The version the ITE runs; null when its EPROM held no signed image at the last CoR reset.
        /// </summary>
        public string IteRunning { get; set; }

        public bool IteAccess { get; set; }

        /// <summary>
        /// The ITE EPROM: MD5 of its image part, of its signature part, the image part the
        /// signature was written for, and the version the image names.
        /// </summary>
        public string EpromImage { get; set; }

        public string EpromSignature { get; set; }

        public string EpromSignedImage { get; set; }

        public string EpromVersion { get; set; }

        public IEnumerable<Vs3kNode> Nodes => new[] { Cor, For };

        public Vs3kNode Node(string mac) =>
            Nodes.FirstOrDefault(node => string.Equals(node.Mac, mac, StringComparison.OrdinalIgnoreCase));

        public void EraseEprom()
        {
            EpromImage = null;
            EpromSignature = null;
            EpromSignedImage = null;
            EpromVersion = null;
        }

        /// <summary>
        /// The system firmware version as the FoR reports it: its running version, then the lower
        /// of its UPT bank's version and the ITE version, each as major*10000+minor*100+patch.
        /// </summary>
        public string ComputeSystemVersion()
        {
            var running = Parts(For.Running);
            var upt = Decimal(For.UptBank.Version);
            var ite = Decimal(IteRunning);
            return $"{running[0]}.{running[1]}.{running[2]}.{Math.Min(upt, ite)}";
        }

        /// <summary>
        /// The node restarts: it runs what its firmware bank holds, Auto LPPF is on again, the link
        /// leaves Active mode; a CoR restart also restarts the ITE from its EPROM.
        /// </summary>
        public void Reset(Vs3kNode node)
        {
            node.Running = node.FirmwareBank.Version;
            node.AutoLppf = true;
            ActiveLink = false;
            if (node == Cor)
            {
                IteAccess = false;
                IteRunning = EpromImage != null && EpromSignature != null && EpromSignedImage == EpromImage ? EpromVersion : null;
            }
        }

        /// <summary>
        /// The system of this simulated device: as last saved while the simulator still reports the
        /// system version saved with it, else as the simulator's firmware version describes it.
        /// </summary>
        public static Vs3kSystem Load(SimulatedDevice device)
        {
            var path = StatePath(device.SerialNumber);
            if (File.Exists(path))
            {
                var saved = Read(device.SerialNumber, path);
                if (saved.SystemVersion == device.FirmwareVersion)
                {
                    return saved;
                }
            }

            var system = FromVersion(device.SerialNumber, device.FirmwareVersion);
            if (system.SystemVersion != device.FirmwareVersion)
            {
                HeadsetSimulatorClient.SetFirmwareVersion(device.SerialNumber, system.SystemVersion);
            }

            system.Save();
            return system;
        }

        /// <summary>
        /// A system running one release throughout: "major.minor.patch[.N]", where N (the UPT and
        /// ITE version as a decimal) defaults to that of major.minor.patch.
        /// </summary>
        private static Vs3kSystem FromVersion(string serialNumber, string version)
        {
            var system = new Vs3kSystem(serialNumber);
            var parts = (version ?? "").Split('.');
            var running = Normalize(version);
            var rest = parts.Length > 3 && int.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out var n)
                ? $"{n / 10000}.{n / 100 % 100}.{n % 100}"
                : running;

            var macs = MD5.Create().ComputeHash(Encoding.ASCII.GetBytes(serialNumber));
            // Locally administered unicast addresses, derived from the serial number.
            system.Cor.Mac = "02" + Hex(macs, 0, 5);
            system.For.Mac = "06" + Hex(macs, 5, 5);
            foreach (var node in system.Nodes)
            {
                node.Running = running;
                node.FirmwareBank.Version = running;
                node.FirmwareBank.Hash = HashOf(node.Mac + "/1/" + running);
                node.UptBank.Version = rest;
                node.UptBank.Hash = HashOf(node.Mac + "/2/" + rest);
            }

            system.EpromImage = HashOf("ITE image " + rest);
            system.EpromSignature = HashOf("ITE signature " + rest);
            system.EpromSignedImage = system.EpromImage;
            system.EpromVersion = rest;
            system.IteRunning = rest;
            system.SystemVersion = system.ComputeSystemVersion();
            return system;
        }

        public void Save()
        {
            var lines = new List<string>
            {
                "system=" + SystemVersion,
                "link.active=" + ActiveLink,
                "ite.running=" + IteRunning,
                "ite.access=" + IteAccess,
                "eprom.image=" + EpromImage,
                "eprom.signature=" + EpromSignature,
                "eprom.signed=" + EpromSignedImage,
                "eprom.version=" + EpromVersion,
            };
            foreach (var node in Nodes)
            {
                var key = node.Role.ToLowerInvariant();
                lines.Add($"{key}.mac={node.Mac}");
                lines.Add($"{key}.running={node.Running}");
                lines.Add($"{key}.lppf={node.AutoLppf}");
                lines.Add($"{key}.bank1.version={node.FirmwareBank.Version}");
                lines.Add($"{key}.bank1.hash={node.FirmwareBank.Hash}");
                lines.Add($"{key}.bank2.version={node.UptBank.Version}");
                lines.Add($"{key}.bank2.hash={node.UptBank.Hash}");
            }

            var path = StatePath(SerialNumber);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, lines);
        }

        private static Vs3kSystem Read(string serialNumber, string path)
        {
            var values = File.ReadAllLines(path)
                .Select(line => line.Split(new[] { '=' }, 2))
                .Where(pair => pair.Length == 2)
                .ToDictionary(pair => pair[0], pair => pair[1].Length == 0 ? null : pair[1]);
            string Get(string key) => values.TryGetValue(key, out var value) ? value : null;

            var system = new Vs3kSystem(serialNumber)
            {
                SystemVersion = Get("system"),
                ActiveLink = Get("link.active") == bool.TrueString,
                IteRunning = Get("ite.running"),
                IteAccess = Get("ite.access") == bool.TrueString,
                EpromImage = Get("eprom.image"),
                EpromSignature = Get("eprom.signature"),
                EpromSignedImage = Get("eprom.signed"),
                EpromVersion = Get("eprom.version"),
            };
            foreach (var node in system.Nodes)
            {
                var key = node.Role.ToLowerInvariant();
                node.Mac = Get(key + ".mac");
                node.Running = Get(key + ".running");
                node.AutoLppf = Get(key + ".lppf") != bool.FalseString;
                node.FirmwareBank.Version = Get(key + ".bank1.version");
                node.FirmwareBank.Hash = Get(key + ".bank1.hash");
                node.UptBank.Version = Get(key + ".bank2.version");
                node.UptBank.Hash = Get(key + ".bank2.hash");
            }

            return system;
        }

        private static string StatePath(string serialNumber)
        {
            return Path.Combine(HeadsetSimulatorClient.SocketPath + ".vs3k", serialNumber + ".txt");
        }

        /// <summary>
        /// "major.minor.patch" of a version text (missing parts 0), or null.
        /// </summary>
        public static string Normalize(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }

            var parts = Parts(version);
            return $"{parts[0]}.{parts[1]}.{parts[2]}";
        }

        /// <summary>
        /// Major, minor and patch of a version text; 0 for what it lacks (all 0 for null).
        /// </summary>
        public static int[] Parts(string version)
        {
            var parts = new int[3];
            var texts = (version ?? "").Split('.');
            for (var i = 0; i < 3 && i < texts.Length; i++)
            {
                int.TryParse(texts[i], NumberStyles.None, CultureInfo.InvariantCulture, out parts[i]);
            }

            return parts;
        }

        private static int Decimal(string version)
        {
            var parts = Parts(version);
            return parts[0] * 10000 + parts[1] * 100 + parts[2];
        }

        public static string HashOf(byte[] data) => Hex(MD5.Create().ComputeHash(data), 0, 16);

        private static string HashOf(string text) => HashOf(Encoding.UTF8.GetBytes(text));

        public static string Hex(byte[] bytes, int offset, int count)
        {
            var text = new StringBuilder(count * 2);
            for (var i = offset; i < offset + count; i++)
            {
                text.Append(bytes[i].ToString("X2", CultureInfo.InvariantCulture));
            }

            return text.ToString();
        }
    }
}
