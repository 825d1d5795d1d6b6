// Stand-in for ConexantFwUpdateApi of ConexantFwuWrapper.dll (the managed wrapper of Conexant's HID
// firmware update library), acting on the headset simulator: a device is addressed by USB ids and
// serial number, an image is checked and written in blocks, and the device then restarts with the
// image's version.
//
// The image it accepts: "CNXT" (4 ASCII bytes), the image version as ASCII text "major.minor.build"
// ended by a zero byte, then the image data (at least one byte).
using System;
using System.Linq;
using System.Text;
using System.Threading;
using HeadsetSimulation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    public enum ConexantResult
    {
        Success = 0,
        DeviceNotFound = 1,
        DeviceBusy = 2,
        InvalidImage = 3,
        WriteFailed = 4,
    }

    public delegate void ConexantProgressCallback(int percent);

    public class ConexantFwUpdateApi
    {
        private const int BlockSize = 4096;
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("CNXT");
        private int busy;

        /// <summary>
        /// The version the image carries, or null when it is no Conexant image.
        /// </summary>
        public string GetImageVersion(byte[] image)
        {
            if (image == null || image.Length < Magic.Length + 2 || !image.Take(Magic.Length).SequenceEqual(Magic))
            {
                return null;
            }

            var end = Array.IndexOf(image, (byte)0, Magic.Length);
            if (end < 0 || end + 1 >= image.Length)
            {
                return null;
            }

            var version = Encoding.ASCII.GetString(image, Magic.Length, end - Magic.Length);
            return Version.TryParse(version, out _) ? version : null;
        }

        /// <summary>
        /// Writes the image to the device and starts it; blocks until the image is written. The
        /// device then restarts and comes back in normal mode running the image's version. One
        /// download at a time.
        /// </summary>
        public ConexantResult Download(int vendorId, int productId, string serialNumber, byte[] image, ConexantProgressCallback progress)
        {
            var version = GetImageVersion(image);
            if (version == null)
            {
                return ConexantResult.InvalidImage;
            }

            if (Interlocked.CompareExchange(ref busy, 1, 0) != 0)
            {
                return ConexantResult.DeviceBusy;
            }

            try
            {
                if (Find(vendorId, productId, serialNumber) == null)
                {
                    return ConexantResult.DeviceNotFound;
                }

                for (int done = 0; done < image.Length;)
                {
                    done = Math.Min(image.Length, done + BlockSize);
                    if (Find(vendorId, productId, serialNumber) == null)
                    {
                        return ConexantResult.WriteFailed;
                    }

                    Thread.Sleep(5);
                    progress?.Invoke((int)(100L * done / image.Length));
                }

                return HeadsetSimulatorClient.InstallFirmware(serialNumber, version) ? ConexantResult.Success : ConexantResult.WriteFailed;
            }
            finally
            {
                busy = 0;
            }
        }

        private static SimulatedDevice Find(int vendorId, int productId, string serialNumber) =>
            HeadsetSimulatorClient.List().FirstOrDefault(d =>
                d.VendorId == vendorId && d.ProductId == productId &&
                (serialNumber == null || string.Equals(d.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase)));
    }
}
