// Stand-in for VcpSdkCmd.exe, the VS3K vendor's command line tool that the VS3K firmware update
// (017, CommandExecutor) runs as a process. It answers the commands 017 sends, with the output its
// parsers read, from the simulated devices of the headset simulator (stubs/HeadsetSimulator):
//   ports                                              the USB devices, as ports "hn<n>"
//   <port> VCPGET <leaf> <size>                        a link leaf (HDBT link, MAC chain)
//   <port> VCPGET <mac> <tpg> <subsystem> <leaf> <size>  a leaf of one node
//   <port> VCPSET <leaf> <value>                       link request mode
//   <port> VCPSET <mac> <tpg> <subsystem> <leaf> <value> Auto LPPF, ITE access, reset
//   <port> ERASE|BURN|VERIFY <mac> <tpg> <subsystem> <bank> [<image>] [/eprom-leaf-address <leaf>]
//          [/image-exclude|/image-include <range>]    flash banks; bank ff is the EPROM at the leaf
//   <port> FAST-VERIFY <mac> <tpg> <subsystem> <bank>  the version and fingerprint a bank holds
// Exit code 0 on success; 1 with "Failed: ..." on standard error otherwise.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using HeadsetSimulation;

namespace VcpSdkCmd
{
    internal static class Program
    {
        private const int VcpProductNumber = 13;

        // MIB leaves (00 + level 2, 3, 4).
        private const string HdbtLinkLeaf = "00030102";
        private const string MacChainLeaf = "00040105";
        private const string VersionIdLeaf = "00010300";
        private const string SerialNumberLeaf = "00010003";
        private const string IteVersionLeaf = "00050102";
        private const string CurrentBankLeaf = "00010309";
        private const string LinkModeLeaf = "00030103";
        private const string CurrentUptLeaf = "0001030A";
        private const string BankInfoLeaf = "00010403";
        private const string ResetLeaf = "00010604";
        private const string AutoLppfLeaf = "00010903";
        private const string RequestModeLeaf = "00010901";
        private const string IteStatusLeaf = "00050101";
        private const string IteEpromLeaf = "00050100";

        /// <summary>
        /// Link mode values: what the link reports, and the request that forces Active mode.
        /// </summary>
        private const byte ActiveLinkMode = 0x05;
        private const byte NormalLinkMode = 0x01;
        private const byte RequestActiveMode = 0x02;

        private static int Main(string[] args)
        {
            try
            {
                if (args.Length == 1 && string.Equals(args[0], "ports", StringComparison.OrdinalIgnoreCase))
                {
                    return Ports();
                }

                if (args.Length < 2)
                {
                    return Fail("usage: VcpSdkCmd ports | <port> VCPGET|VCPSET|ERASE|BURN|VERIFY|FAST-VERIFY ...");
                }

                var device = FindPort(args[0]);
                if (device == null)
                {
                    return Fail($"port {args[0]} not found");
                }

                var system = Vs3kSystem.Load(device);
                var verb = args[1].ToUpperInvariant();
                var rest = args.Skip(2).ToArray();
                switch (verb)
                {
                    case "VCPGET":
                        return VcpGet(system, rest);
                    case "VCPSET":
                        return VcpSet(system, rest);
                    case "ERASE":
                    case "BURN":
                    case "VERIFY":
                        return Flash(system, verb, rest);
                    case "FAST-VERIFY":
                        return FastVerify(system, rest);
                    default:
                        return Fail($"unknown command {args[1]}");
                }
            }
            catch (IOException e)
            {
                return Fail(e.Message);
            }
        }

        /// <summary>
        /// The present USB devices of the simulator, numbered in its order.
        /// </summary>
        private static SimulatedDevice[] UsbDevices() =>
            HeadsetSimulatorClient.List().Where(device => device.IsUsb).ToArray();

        private static SimulatedDevice FindPort(string portId)
        {
            var devices = UsbDevices();
            for (var i = 0; i < devices.Length; i++)
            {
                if (string.Equals(PortId(i), portId, StringComparison.OrdinalIgnoreCase))
                {
                    return devices[i];
                }
            }

            return null;
        }

        private static string PortId(int index) => "hn" + (index + 1).ToString(CultureInfo.InvariantCulture);

        private static int Ports()
        {
            var devices = UsbDevices();
            Console.WriteLine("port    name                  description");
            Console.WriteLine("-------------------------------------------------------------");
            for (var i = 0; i < devices.Length; i++)
            {
                var d = devices[i];
                Console.WriteLine($"{PortId(i),-7} vid_{d.VendorId:x4}&pid_{d.ProductId:x4}     {d.Name} ({d.SerialNumber})");
            }

            return 0;
        }

        private static int VcpGet(Vs3kSystem system, string[] args)
        {
            if (args.Length == 2)
            {
                var size = ParseSize(args[1]);
                switch (args[0].ToUpperInvariant())
                {
                    case HdbtLinkLeaf:
                        // The link is up whenever the device answers (it is gone while it restarts).
                        return Value(new byte[] { 0x01 }, size);
                    case MacChainLeaf:
                        return Value(MacChain(system), size);
                    default:
                        return Fail($"leaf {args[0]} is not a link leaf");
                }
            }

            if (args.Length != 5)
            {
                return Fail("VCPGET: expected <leaf> <size> or <mac> <tpg> <subsystem> <leaf> <size>");
            }

            var node = system.Node(args[0]);
            if (node == null)
            {
                return Fail($"no node with MAC address {args[0]} on this link");
            }

            var leafSize = ParseSize(args[4]);
            switch (args[3].ToUpperInvariant())
            {
                case VersionIdLeaf:
                    return Value(VersionId(node.Running), leafSize);
                case SerialNumberLeaf:
                    return Value(System.Text.Encoding.ASCII.GetBytes(system.SerialNumber), leafSize);
                case IteVersionLeaf:
                    if (node != system.Cor)
                    {
                        return Fail($"the {node.Role} node has no ITE");
                    }

                    if (system.IteRunning == null)
                    {
                        return Fail("the ITE does not answer (no signed image in its EPROM)");
                    }

                    return Value(System.Text.Encoding.ASCII.GetBytes("ITE_" + system.IteRunning), leafSize);
                case CurrentBankLeaf:
                    return Value(new[] { (byte)Vs3kSystem.FirmwareBankNumber }, leafSize);
                case CurrentUptLeaf:
                    return Value(new byte[] { 0x01, Vs3kSystem.UptBankNumber }, leafSize);
                case LinkModeLeaf:
                    return Value(new[] { system.ActiveLink ? ActiveLinkMode : NormalLinkMode }, leafSize);
                case BankInfoLeaf:
                    return Value(BankInfo(node), leafSize);
                default:
                    return Fail($"leaf {args[3]} cannot be read");
            }
        }

        private static int VcpSet(Vs3kSystem system, string[] args)
        {
            if (args.Length == 2)
            {
                if (!string.Equals(args[0], RequestModeLeaf, StringComparison.OrdinalIgnoreCase))
                {
                    return Fail($"leaf {args[0]} is not a link leaf");
                }

                system.ActiveLink = ParseByte(args[1]) == RequestActiveMode;
                system.Save();
                return Success();
            }

            if (args.Length != 5)
            {
                return Fail("VCPSET: expected <leaf> <value> or <mac> <tpg> <subsystem> <leaf> <value>");
            }

            var node = system.Node(args[0]);
            if (node == null)
            {
                return Fail($"no node with MAC address {args[0]} on this link");
            }

            var value = ParseByte(args[4]);
            switch (args[3].ToUpperInvariant())
            {
                case AutoLppfLeaf:
                    node.AutoLppf = value != 0;
                    system.Save();
                    return Success();
                case IteStatusLeaf:
                    if (node != system.Cor)
                    {
                        return Fail($"the {node.Role} node has no ITE");
                    }

                    system.IteAccess = value != 0;
                    system.Save();
                    return Success();
                case ResetLeaf:
                    system.Reset(node);
                    system.SystemVersion = system.ComputeSystemVersion();
                    system.Save();
                    // The device restarts: it reports the system version it comes back with.
                    HeadsetSimulatorClient.SetFirmwareVersion(system.SerialNumber, system.SystemVersion);
                    HeadsetSimulatorClient.InstallFirmware(system.SerialNumber, system.SystemVersion);
                    return Success();
                default:
                    return Fail($"leaf {args[3]} cannot be written");
            }
        }

        private static int Flash(Vs3kSystem system, string verb, string[] args)
        {
            var erase = verb == "ERASE";
            if (args.Length < (erase ? 4 : 5))
            {
                return Fail($"{verb}: expected <mac> <tpg> <subsystem> <bank>{(erase ? "" : " <image>")}");
            }

            var node = system.Node(args[0]);
            if (node == null)
            {
                return Fail($"no node with MAC address {args[0]} on this link");
            }

            var bankText = args[3];
            var options = args.Skip(erase ? 4 : 5).ToArray();
            var imagePath = erase ? null : args[4];
            byte[] image = null;
            if (!erase)
            {
                if (!File.Exists(imagePath))
                {
                    return Fail($"cannot open image {imagePath}");
                }

                image = File.ReadAllBytes(imagePath);
            }

            if (verb != "VERIFY")
            {
                // Writing the flash of a node takes the link in Active mode and Auto LPPF off there.
                if (!system.ActiveLink)
                {
                    return Fail("the link is not in Active mode");
                }

                if (node.AutoLppf)
                {
                    return Fail($"Auto LPPF is enabled on the {node.Role} node");
                }
            }

            if (string.Equals(bankText, "ff", StringComparison.OrdinalIgnoreCase))
            {
                return Eprom(system, node, verb, image, options);
            }

            var bankNumber = int.Parse(bankText, NumberStyles.None, CultureInfo.InvariantCulture);
            var bank = node.Bank(bankNumber);
            if (bank == null)
            {
                return Fail($"no bank {bankNumber} on the {node.Role} node");
            }

            switch (verb)
            {
                case "ERASE":
                    bank.Erase();
                    system.Save();
                    Console.WriteLine($"Erase bank {bankNumber} succeeded");
                    return 0;
                case "BURN":
                    if (!bank.IsErased)
                    {
                        return Fail($"bank {bankNumber} is not erased");
                    }

                    var version = Vs3kSystem.Normalize(FirmwareImage.FindVersion(image));
                    if (version == null)
                    {
                        return Fail($"{imagePath} is no VS3K image (it names no version)");
                    }

                    bank.Version = version;
                    bank.Hash = Vs3kSystem.HashOf(image);
                    system.Save();
                    Console.WriteLine($"Burn bank {bankNumber} succeeded ({image.Length} bytes, version {version})");
                    return 0;
                default:
                    if (bank.Hash != Vs3kSystem.HashOf(image))
                    {
                        return Fail($"Verify bank {bankNumber} failed: the bank does not hold {imagePath}");
                    }

                    Console.WriteLine($"Verify bank {bankNumber} succeeded");
                    return 0;
            }
        }

        /// <summary>
        /// The ITE EPROM of the CoR node. The range of /image-exclude and /image-include names the
        /// signature block at the end of the image by its length (the first figure); the image part
        /// is all before it.
        /// </summary>
        private static int Eprom(Vs3kSystem system, Vs3kNode node, string verb, byte[] image, string[] options)
        {
            var leaf = Option(options, "/eprom-leaf-address");
            if (node != system.Cor || !string.Equals(leaf, IteEpromLeaf, StringComparison.OrdinalIgnoreCase))
            {
                return Fail($"no EPROM at leaf {leaf ?? "(none)"} on the {node.Role} node");
            }

            if (!system.IteAccess)
            {
                return Fail("ITE access is not enabled");
            }

            if (verb == "ERASE")
            {
                system.EraseEprom();
                system.Save();
                Console.WriteLine("Erase EPROM succeeded");
                return 0;
            }

            var exclude = Option(options, "/image-exclude");
            var include = Option(options, "/image-include");
            var range = exclude ?? include;
            if (range == null)
            {
                return Fail("an EPROM image needs /image-exclude or /image-include");
            }

            var signatureLength = Convert.ToInt32(range.Split('-')[0], 16);
            if (image.Length <= signatureLength)
            {
                return Fail($"the image is shorter than its {signatureLength}-byte signature block");
            }

            var imagePart = Vs3kSystem.HashOf(image.Take(image.Length - signatureLength).ToArray());
            var signaturePart = Vs3kSystem.HashOf(image.Skip(image.Length - signatureLength).ToArray());
            if (verb == "VERIFY")
            {
                var holds = exclude != null ? system.EpromImage == imagePart : system.EpromSignature == signaturePart;
                if (!holds)
                {
                    return Fail("Verify EPROM failed: the EPROM does not hold the image");
                }

                Console.WriteLine("Verify EPROM succeeded");
                return 0;
            }

            if (exclude != null)
            {
                if (system.EpromImage != null)
                {
                    return Fail("the EPROM image part is not erased");
                }

                var version = Vs3kSystem.Normalize(FirmwareImage.FindVersion(image));
                if (version == null)
                {
                    return Fail("the image is no ITE image (it names no version)");
                }

                system.EpromImage = imagePart;
                system.EpromVersion = version;
            }
            else
            {
                if (system.EpromSignature != null)
                {
                    return Fail("the EPROM signature part is not erased");
                }

                system.EpromSignature = signaturePart;
                system.EpromSignedImage = imagePart;
            }

            system.Save();
            Console.WriteLine($"Burn EPROM succeeded ({(exclude != null ? image.Length - signatureLength : signatureLength)} bytes)");
            return 0;
        }

        private static int FastVerify(Vs3kSystem system, string[] args)
        {
            if (args.Length != 4)
            {
                return Fail("FAST-VERIFY: expected <mac> <tpg> <subsystem> <bank>");
            }

            var watch = Stopwatch.StartNew();
            var node = system.Node(args[0]);
            if (node == null)
            {
                return Fail($"no node with MAC address {args[0]} on this link");
            }

            var bankNumber = int.Parse(args[3], NumberStyles.None, CultureInfo.InvariantCulture);
            var bank = node.Bank(bankNumber);
            if (bank == null || bank.IsErased)
            {
                // The run itself succeeded; its result is the failed verification.
                Console.WriteLine($"Fast Verify bank {bankNumber} failed: {(bank == null ? "no such bank" : "the bank is erased")}");
                return 0;
            }

            Console.WriteLine($"Fast Verify bank {bankNumber} succeeded");
            Console.WriteLine($"Device is: VS3K {bank.Version} [{bank.Hash.Substring(0, 16)}]");
            Console.WriteLine($"Time elapsed: {watch.Elapsed.TotalSeconds.ToString("0.0000000", CultureInfo.InvariantCulture)} seconds");
            return 0;
        }

        /// <summary>
        /// Both nodes with their hop and MAC address: reserved byte, node count, then per node its
        /// hop, MAC address and a flags byte (CoR first).
        /// </summary>
        private static byte[] MacChain(Vs3kSystem system)
        {
            var chain = new byte[2 + 2 * 8];
            chain[1] = 2;
            var offset = 2;
            byte hop = 0;
            foreach (var node in new[] { system.Cor, system.For })
            {
                chain[offset] = hop++;
                Bytes(node.Mac).CopyTo(chain, offset + 1);
                offset += 8;
            }

            return chain;
        }

        /// <summary>
        /// The VersionID leaf: nibbles product number (low), major, minor, patch (low), build id,
        /// platform (bit 1: patch high nibble present), four reserved, product number (high),
        /// patch (high), then image type (bit 0: ROM wait-state), version type and revision.
        /// </summary>
        private static byte[] VersionId(string running)
        {
            var parts = Vs3kSystem.Parts(running);
            var nibbles = new int[16];
            nibbles[0] = VcpProductNumber & 0x0F;
            nibbles[1] = (parts[0] >> 4) & 0x0F;
            nibbles[2] = parts[0] & 0x0F;
            nibbles[3] = (parts[1] >> 4) & 0x0F;
            nibbles[4] = parts[1] & 0x0F;
            nibbles[5] = parts[2] & 0x0F;
            nibbles[7] = 0x02;
            nibbles[12] = (VcpProductNumber >> 4) & 0x0F;
            nibbles[13] = (parts[2] >> 4) & 0x0F;
            nibbles[15] = running == null ? 0x01 : 0x00;
            var bytes = new byte[8];
            for (var i = 0; i < 8; i++)
            {
                bytes[i] = (byte)((nibbles[2 * i] << 4) | nibbles[2 * i + 1]);
            }

            return bytes;
        }

        /// <summary>
        /// Reserved byte, bank count, then per bank its index, type (1 firmware, 2 UPT) and data
        /// (18 bytes for a firmware bank, 15 for an UPT bank, both counting index and type) with the
        /// version: product number in the high nibble of byte 2, major of byte 3, minor of byte 4,
        /// patch in the low nibbles of bytes 8 (high) and 4 (low). An erased bank has version 0.
        /// </summary>
        private static byte[] BankInfo(Vs3kNode node)
        {
            var firmware = BankRecord(Vs3kSystem.FirmwareBankNumber, 1, 18, node.FirmwareBank);
            var upt = BankRecord(Vs3kSystem.UptBankNumber, 2, 15, node.UptBank);
            return new byte[] { 0x00, 0x02 }.Concat(firmware).Concat(upt).ToArray();
        }

        private static byte[] BankRecord(int index, byte type, int length, FlashBank bank)
        {
            var record = new byte[length];
            record[0] = (byte)index;
            record[1] = type;
            if (!bank.IsErased)
            {
                var parts = Vs3kSystem.Parts(bank.Version);
                record[2] = (byte)((VcpProductNumber & 0x0F) << 4);
                record[3] = (byte)((parts[0] & 0x0F) << 4);
                record[4] = (byte)(((parts[1] & 0x0F) << 4) | (parts[2] & 0x0F));
                record[8] = (byte)((parts[2] >> 4) & 0x0F);
            }

            return record;
        }

        /// <summary>
        /// Writes the leaf as read: its value, zero-filled or cut to the size asked for.
        /// </summary>
        private static int Value(byte[] value, int size)
        {
            var leaf = new byte[size];
            Array.Copy(value, leaf, Math.Min(size, value.Length));
            Console.WriteLine("VCP code: 00000000 (Success)");
            Console.WriteLine("Value: " + Vs3kSystem.Hex(leaf, 0, leaf.Length));
            return 0;
        }

        private static int Success()
        {
            Console.WriteLine("VCP code: 00000000 (Success)");
            return 0;
        }

        private static int Fail(string message)
        {
            Console.Error.WriteLine("Failed: " + message);
            return 1;
        }

        private static string Option(string[] options, string name)
        {
            var index = Array.FindIndex(options, option => string.Equals(option, name, StringComparison.OrdinalIgnoreCase));
            return index >= 0 && index + 1 < options.Length ? options[index + 1] : null;
        }

        private static int ParseSize(string text) => int.Parse(text, NumberStyles.None, CultureInfo.InvariantCulture);

        private static byte ParseByte(string text) => byte.Parse(text, NumberStyles.HexNumber, CultureInfo.InvariantCulture);

        private static byte[] Bytes(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            }

            return bytes;
        }
    }
}
