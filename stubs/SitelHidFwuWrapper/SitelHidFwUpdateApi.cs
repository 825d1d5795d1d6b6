// Stand-in for SitelHidFwuWrapper.dll (the Sitel HID firmware update library's wrapper):
// SitelHidFwUpdateApi, the calls the Sitel updaters make. It acts on the simulated headset of
// stubs/HeadsetSimulator: OpenDevice opens the device the simulator lists with these USB ids (in
// firmware update mode), FirmwareUpdate writes an image to it with the check, erase, write and
// verify steps reported to the progress handler, and BootNormal restarts it in normal mode with the
// firmware version the written images name (over the air, the device takes that version as soon
// as the image is written). OpenOtaDevice opens a dongle and writes to the headset it carries at GN
// address HS1, whose serial number it reads through the dongle (IDENT ID). While a device is open
// its presence is watched, and its going away is told to the absent handler.
//
// Image files it accepts: any file that can be read and is not empty; a file ending in .hex must
// be Intel HEX with correct record checksums.
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HeadsetSimulation;

namespace SitelHidFwuWrapper
{
    public class SitelHidFwUpdateApi
    {
        private const int PollInterval = 250;
        private const int StepDelay = 10;
        private const int PageSize = 256;

        private readonly object gate = new object();

        private ProgressHandler progressHandler;
        private DevicePresentHandler devicePresentHandler;
        private DeviceAbsentHandler deviceAbsentHandler;
        private string logPath;

        private SimulatedDevice device;
        private string target;
        private CancellationTokenSource watch;
        private string writtenVersion;
        private bool bootNormalPending;
        private int busy;

        /// <summary>
        /// Starts a session; a log folder path makes the library log what it does to SitelFwu.log
        /// beside it.
        /// </summary>
        public void Init(string logFolderPath)
        {
            logPath = logFolderPath == null ? null : logFolderPath + ".log";
            Log("Init");
        }

        public void SetProgressHandler(ProgressHandler handler) => progressHandler = handler;

        public void SetDevicePresentHandler(DevicePresentHandler handler) => devicePresentHandler = handler;

        public void SetDeviceAbsentHandler(DeviceAbsentHandler handler) => deviceAbsentHandler = handler;

        /// <summary>
        /// Opens the device in firmware update mode with these USB ids; the present handler hears
        /// of it once it is open.
        /// </summary>
        public bool OpenDevice(int vendorId, int productId) => Open(vendorId, productId);

        /// <summary>
        /// Opens the USB dongle with these ids that relays the update over the air to its headset.
        /// </summary>
        public bool OpenOtaDevice(int vendorId, int productId) => Open(vendorId, productId) && (target = ReadHeadsetSerial(device.SerialNumber)) != null;

        /// <summary>
        /// Starts writing an image to a target of the open device; false when no device is open or
        /// an image is still being written.
        /// </summary>
        public bool FirmwareUpdate(Target target, string fileName)
        {
            SimulatedDevice open;
            lock (gate)
            {
                open = device;
            }

            if (open == null || Interlocked.CompareExchange(ref busy, 1, 0) != 0)
            {
                return false;
            }

            Log($"FirmwareUpdate {target} {fileName}");
            Task.Run(() => Write(open, fileName));
            return true;
        }

        /// <summary>
        /// The simulated device has its Bluetooth part on board, so every target of an open device
        /// finds it.
        /// </summary>
        public bool IsBluetoothPresent(Target target)
        {
            lock (gate)
            {
                return device != null;
            }
        }

        /// <summary>
        /// Restarts the open device in normal mode with the firmware written to it; the progress
        /// handler hears STATUS_BOOT_NORMAL once it is back.
        /// </summary>
        public void BootNormal()
        {
            SimulatedDevice open;
            lock (gate)
            {
                open = device;
                if (open == null)
                {
                    return;
                }

                bootNormalPending = true;
            }

            var version = writtenVersion ?? HeadsetSimulatorClient.Find(open.SerialNumber)?.FirmwareVersion;
            Log($"BootNormal, firmware version {version}");
            if (version != null)
            {
                HeadsetSimulatorClient.InstallFirmware(open.SerialNumber, version);
            }
        }

        public void CloseDevice()
        {
            lock (gate)
            {
                watch?.Cancel();
                watch = null;
                device = null;
                bootNormalPending = false;
            }
        }

        /// <summary>
        /// Ends the session.
        /// </summary>
        public void Cleanup()
        {
            CloseDevice();
            progressHandler = null;
            devicePresentHandler = null;
            deviceAbsentHandler = null;
            Log("Cleanup");
            logPath = null;
        }

        private bool Open(int vendorId, int productId)
        {
            var found = HeadsetSimulatorClient.Find(vendorId, productId);
            if (found == null)
            {
                Log($"Open 0x{vendorId:X4}:0x{productId:X4} failed: no such device");
                return false;
            }

            CancellationTokenSource token;
            lock (gate)
            {
                watch?.Cancel();
                device = found;
                target = found.SerialNumber;
                writtenVersion = null;
                bootNormalPending = false;
                token = watch = new CancellationTokenSource();
            }

            Log($"Opened {found.Name} ({found.SerialNumber})");
            Task.Run(() => Watch(found, token.Token));
            return true;
        }

        /// <summary>
        /// Tells the present handler of the opened device (the simulated device is the headset, so
        /// a headset is present), then follows the device until it is closed.
        /// </summary>
        private void Watch(SimulatedDevice opened, CancellationToken token)
        {
            devicePresentHandler?.Invoke(true);
            var gone = false;
            while (!token.IsCancellationRequested)
            {
                Thread.Sleep(PollInterval);
                var now = HeadsetSimulatorClient.Find(opened.SerialNumber);
                if (token.IsCancellationRequested)
                {
                    return;
                }

                if (now == null)
                {
                    if (!gone)
                    {
                        gone = true;
                        Log("Device absent");
                        deviceAbsentHandler?.Invoke();
                    }
                }
                else if (bootNormalPending && !now.InFirmwareUpdateMode)
                {
                    bootNormalPending = false;
                    Log($"Device back in normal mode, firmware version {now.FirmwareVersion}");
                    progressHandler?.Invoke(Status.STATUS_BOOT_NORMAL, 100);
                }
            }
        }

        private void Write(SimulatedDevice open, string fileName)
        {
            byte[] image;
            try
            {
                image = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                End(Status.STATUS_OPEN_FILE_FAILED, 0);
                return;
            }

            if (image.Length == 0 ||
                (fileName.EndsWith(".hex", StringComparison.OrdinalIgnoreCase) && !IsIntelHex(image)))
            {
                End(Status.STATUS_FILE_FORMAT_ERROR, 0);
                return;
            }

            Report(Status.STATUS_CHECK, 0);
            var pages = (image.Length + PageSize - 1) / PageSize;
            var steps = Math.Min(pages, 20);
            foreach (var status in new[] { Status.STATUS_ERASING, Status.STATUS_WRITING, Status.STATUS_VERIFING })
            {
                for (var step = 1; step <= steps; step++)
                {
                    Thread.Sleep(StepDelay);
                    if (HeadsetSimulatorClient.Find(open.SerialNumber) == null)
                    {
                        // The watcher tells the absent handler.
                        Log($"{status} stopped: device gone");
                        Interlocked.Exchange(ref busy, 0);
                        return;
                    }

                    if (status == Status.STATUS_VERIFING && step == steps)
                    {
                        writtenVersion = FirmwareImage.FindVersion(image) ?? writtenVersion;
                        Log($"Wrote {image.Length} bytes from {fileName}");
                        if (!open.InFirmwareUpdateMode && writtenVersion != null)
                        {
                            // Over the air the headset takes the image while the dongle stays
                            // attached; nothing boots it afterwards.
                            HeadsetSimulatorClient.SetFirmwareVersion(target, writtenVersion);
                        }

                        End(status, 100);
                    }
                    else
                    {
                        Report(status, 100 * step / steps);
                    }
                }
            }
        }

        private void Report(Status status, int percent)
        {
            progressHandler?.Invoke(status, percent);
        }

        /// <summary>
        /// Ends the running write before the last report, so that the handler may start the next.
        /// </summary>
        private void End(Status status, int percent)
        {
            Interlocked.Exchange(ref busy, 0);
            Report(status, percent);
        }

        /// <summary>
        /// Reads IDENT ID at HS1 through the dongle's GN protocol channel; null when the dongle
        /// answers with a NACK or not at all.
        /// </summary>
        private static string ReadHeadsetSerial(string dongleSerial)
        {
            using (var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified) { ReceiveTimeout = 5000 })
            {
                socket.Connect(new UnixEndPoint(HeadsetSimulatorClient.SocketPath));
                using (var stream = new NetworkStream(socket, ownsSocket: false))
                {
                    var open = Encoding.ASCII.GetBytes("GNP\t" + dongleSerial + "\n");
                    stream.Write(open, 0, open.Length);
                    // Each packet goes with its length byte: HS1 from PC, packet id, a read of 6
                    // bytes, IDENT ID.
                    stream.Write(new byte[] { 6, 4, 0, 0xA5, 0x46, 2, 1 }, 0, 7);
                    try
                    {
                        if (Encoding.ASCII.GetString(ReadExactly(stream, 3)) != "OK\n")
                        {
                            return null;
                        }

                        while (true)
                        {
                            var packet = ReadExactly(stream, ReadExactly(stream, 1)[0]);
                            if (packet.Length >= 5 && packet[2] == 0xA5)
                            {
                                return packet[4] == 2 ? Encoding.ASCII.GetString(packet, 6, packet.Length - 6).TrimEnd('\0') : null;
                            }
                        }
                    }
                    catch (IOException)
                    {
                        return null;
                    }
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var bytes = new byte[count];
            for (var got = 0; got < count;)
            {
                var n = stream.Read(bytes, got, count - got);
                if (n == 0)
                {
                    throw new IOException("The simulator closed the channel");
                }

                got += n;
            }

            return bytes;
        }

        /// <summary>
        /// Every line is a record ":LLAAAATT...CC" whose bytes add up to zero.
        /// </summary>
        private static bool IsIntelHex(byte[] image)
        {
            foreach (var raw in System.Text.Encoding.ASCII.GetString(image).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0)
                {
                    return false;
                }

                var sum = 0;
                for (var i = 1; i < line.Length; i += 2)
                {
                    if (!byte.TryParse(line.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b))
                    {
                        return false;
                    }

                    sum += b;
                }

                if ((sum & 0xFF) != 0 || int.Parse(line.Substring(1, 2), NumberStyles.HexNumber) * 2 + 11 != line.Length)
                {
                    return false;
                }
            }

            return true;
        }

        private void Log(string message)
        {
            var path = logPath;
            if (path == null)
            {
                return;
            }

            try
            {
                File.AppendAllText(path, $"{DateTime.Now:O} {message}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // The update goes on without its log.
            }
        }
    }
}
