// Stand-in for DfuEngineWrapper.dll (the managed wrapper of CSR's DFU engine): DfuApi, the calls the
// CSR updaters make. It acts on the simulated headset of stubs/HeadsetSimulator: a device that the
// simulator lists in firmware update mode (its product id is its DFU product id) is a CSR device in
// DFU mode; a download writes the file's image to it and the manifest step restarts it in normal
// mode with the firmware version that the file's comment names ("1 <version> ...").
//
// The .dfu file it accepts:
//   - the CSR DFU header: "CSR-dfu2" (8 ASCII bytes), the format version (uint16 LE, 2), the length
//     of the whole file (uint32 LE), the header length (uint16 LE, counted from the file's start),
//     then the comment, ASCII text padded with zero bytes to the end of the header;
//   - the image;
//   - the 16-byte DFU suffix of the USB DFU 1.1 class: bcdDevice, idProduct, idVendor, bcdDFU
//     (uint16 LE each), "UFD", bLength 16, and dwCRC, the CRC-32 (reflected 0xEDB88320, start
//     0xFFFFFFFF, no final inversion) of every byte before it.
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using HeadsetSimulation;

namespace DfuEngineWrapper
{
    public class DfuApi : IDisposable
    {
        private const string DeviceNamePrefix = "CSR DFU ";
        private const int BlockSize = 1023;
        private const int HeaderFixedLength = 16;
        private const int SuffixLength = 16;

        private DfuStartedDelegate started;
        private DfuProgressDelegate progress;
        private DfuCompletedDelegate completed;

        private SimulatedDevice device;
        private string downloadedVersion;
        private int busy;
        private bool disposed;

        public void SetStartedDelegate(DfuStartedDelegate startedDelegate) => started = startedDelegate;

        public void SetProgressDelegate(DfuProgressDelegate progressDelegate) => progress = progressDelegate;

        public void SetCompletedDelegate(DfuCompletedDelegate completedDelegate) => completed = completedDelegate;

        /// <summary>
        /// The names of the USB devices in DFU mode.
        /// </summary>
        public string[] GetAvailableDevices() =>
            HeadsetSimulatorClient.List()
                .Where(d => d.IsUsb && d.InFirmwareUpdateMode)
                .Select(d => DeviceNamePrefix + d.SerialNumber)
                .ToArray();

        /// <summary>
        /// Opens the device in DFU mode with this name, as GetAvailableDevices gives it.
        /// </summary>
        public bool CreateUSB(string deviceName)
        {
            if (disposed || deviceName == null || !deviceName.StartsWith(DeviceNamePrefix, StringComparison.Ordinal))
            {
                return false;
            }

            var found = HeadsetSimulatorClient.Find(deviceName.Substring(DeviceNamePrefix.Length));
            if (found == null || !found.InFirmwareUpdateMode)
            {
                return false;
            }

            device = found;
            downloadedVersion = null;
            return true;
        }

        /// <summary>
        /// Brings the opened device to the DFU idle state.
        /// </summary>
        public bool StartReconfigure() => Start(DfuOperation.Reconfigure, () =>
            IsStillInDfuMode()
                ? Finish(DfuState.DfuIdle, DfuResultCode.Success, DfuOperation.Reconfigure)
                : Finish(DfuState.DfuError, DfuResultCode.DeviceRemoved, DfuOperation.Reconfigure));

        /// <summary>
        /// Writes the image of a .dfu file to the opened device block by block, then verifies it.
        /// </summary>
        public bool StartDownload(string fileName) => Start(DfuOperation.Download, () =>
        {
            byte[] file;
            try
            {
                file = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return Finish(DfuState.DfuError, DfuResultCode.FileOpenFailed, DfuOperation.Download);
            }

            if (!TryRead(file, out var comment, out var vendorId, out var productId, out _))
            {
                return Finish(DfuState.DfuError, DfuResultCode.InvalidFile, DfuOperation.Download);
            }

            if (vendorId != device.VendorId || productId != device.ProductId)
            {
                return Finish(DfuState.DfuError, DfuResultCode.FileNotForDevice, DfuOperation.Download);
            }

            var total = file.Length;
            for (var done = 0; done < total;)
            {
                done = Math.Min(total, done + BlockSize);
                if (!IsStillInDfuMode())
                {
                    return Finish(DfuState.DfuError, DfuResultCode.DeviceRemoved, DfuOperation.Download);
                }

                Thread.Sleep(10);
                progress?.Invoke(DfuState.DfuDownloadBusy, DfuResultCode.Success, DfuOperation.Download, done, total, (int)(100L * done / total));
            }

            // The device reads the image back and checks it against the file's CRC.
            for (var percent = 0; percent <= 100; percent += 25)
            {
                Thread.Sleep(10);
                progress?.Invoke(DfuState.DfuDownloadIdle, DfuResultCode.Success, DfuOperation.VerifyImage, total * percent / 100, total, percent);
            }

            downloadedVersion = VersionInComment(comment);
            return Finish(DfuState.DfuDownloadIdle, DfuResultCode.Success, DfuOperation.Download);
        });

        /// <summary>
        /// Ends the update: the device takes the downloaded firmware (or keeps its own when nothing
        /// was downloaded) and restarts in normal mode. Completes once it is back.
        /// </summary>
        public bool StartManifest() => Start(DfuOperation.Manifest, () =>
        {
            var serialNumber = device.SerialNumber;
            var version = downloadedVersion ?? HeadsetSimulatorClient.Find(serialNumber)?.FirmwareVersion;
            if (version == null || !HeadsetSimulatorClient.InstallFirmware(serialNumber, version))
            {
                return Finish(DfuState.DfuError, DfuResultCode.DeviceRemoved, DfuOperation.Manifest);
            }

            for (var waited = 0; waited < 30000; waited += 250)
            {
                Thread.Sleep(250);
                var back = HeadsetSimulatorClient.Find(serialNumber);
                if (back != null && !back.InFirmwareUpdateMode)
                {
                    device = null;
                    return Finish(DfuState.AppIdle, DfuResultCode.Success, DfuOperation.Manifest);
                }
            }

            return Finish(DfuState.DfuManifestWaitReset, DfuResultCode.DeviceRemoved, DfuOperation.Manifest);
        });

        /// <summary>
        /// Reads a .dfu file's USB ids, device release number (bcdDevice) and comment; false when it
        /// is no valid .dfu file.
        /// </summary>
        public bool IsDFUFileValid(string fileName, ref string comment, ref int vendorId, ref int productId, ref int version)
        {
            byte[] file;
            try
            {
                file = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return false;
            }

            if (!TryRead(file, out var fileComment, out var fileVendorId, out var fileProductId, out var bcdDevice))
            {
                return false;
            }

            comment = fileComment;
            vendorId = fileVendorId;
            productId = fileProductId;
            version = bcdDevice;
            return true;
        }

        public void Dispose()
        {
            disposed = true;
            started = null;
            progress = null;
            completed = null;
            device = null;
        }

        private static bool TryRead(byte[] file, out string comment, out int vendorId, out int productId, out int bcdDevice)
        {
            comment = null;
            vendorId = productId = bcdDevice = 0;

            if (file.Length < HeaderFixedLength + SuffixLength ||
                Encoding.ASCII.GetString(file, 0, 8) != "CSR-dfu2" ||
                BitConverter.ToUInt32(file, 10) != file.Length)
            {
                return false;
            }

            int headerLength = BitConverter.ToUInt16(file, 14);
            var suffix = file.Length - SuffixLength;
            if (headerLength < HeaderFixedLength || headerLength > suffix ||
                file[suffix + 8] != 'U' || file[suffix + 9] != 'F' || file[suffix + 10] != 'D' || file[suffix + 11] != SuffixLength ||
                BitConverter.ToUInt32(file, file.Length - 4) != Crc32(file, file.Length - 4))
            {
                return false;
            }

            var end = Array.IndexOf(file, (byte)0, HeaderFixedLength, headerLength - HeaderFixedLength);
            comment = Encoding.ASCII.GetString(file, HeaderFixedLength, (end < 0 ? headerLength : end) - HeaderFixedLength);
            bcdDevice = BitConverter.ToUInt16(file, suffix);
            productId = BitConverter.ToUInt16(file, suffix + 2);
            vendorId = BitConverter.ToUInt16(file, suffix + 4);
            return true;
        }

        private static uint Crc32(byte[] data, int length)
        {
            var crc = 0xFFFFFFFFu;
            for (var i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
                }
            }

            return crc;
        }

        /// <summary>
        /// "1 2.5.0 build" names version 2.5.0; a comment in another form names none.
        /// </summary>
        private static string VersionInComment(string comment)
        {
            var words = comment.Split(' ');
            return words.Length >= 2 && words[0] == "1" && Version.TryParse(words[1], out _) ? words[1] : null;
        }

        private bool IsStillInDfuMode()
        {
            var now = device == null ? null : HeadsetSimulatorClient.Find(device.SerialNumber);
            return now != null && now.InFirmwareUpdateMode;
        }

        /// <summary>
        /// Runs one operation on a worker thread, as the engine does; false when no device is open
        /// or another operation is still running.
        /// </summary>
        private bool Start(DfuOperation operation, Func<bool> run)
        {
            if (disposed || device == null || Interlocked.CompareExchange(ref busy, 1, 0) != 0)
            {
                return false;
            }

            Task.Run(() =>
            {
                started?.Invoke(DfuState.DfuIdle, DfuResultCode.Success, operation);
                run();
            });
            return true;
        }

        /// <summary>
        /// Ends the running operation before telling the caller, so that the completed callback may
        /// start the next one.
        /// </summary>
        private bool Finish(DfuState state, DfuResultCode result, DfuOperation operation)
        {
            Interlocked.Exchange(ref busy, 0);
            completed?.Invoke(state, result, operation);
            return result == DfuResultCode.Success;
        }
    }
}
