// Stand-in for MxUvcFwuWrapper.dll (the MX UVC camera firmware update library's wrapper):
// MxUvcFwUpdateApi, the calls the MxUvc updater makes. It acts on the simulated headset of
// stubs/HeadsetSimulator: UpdateFirmware finds the device by USB product id and serial number in
// the simulator's list, uploads the image to it with progress told to the progress handler, and a
// main image gives the device the firmware version the image names (the text after "version").
//
// Image files it accepts: any file that can be read and is not empty.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using HeadsetSimulation;

namespace MxUvcFwuWrapper
{
    public class MxUvcFwUpdateApi : IDisposable
    {
        private const int ChunkSize = 4096;
        private const int StepDelay = 10;

        private ProgressHandler progressHandler;
        private int busy;
        private bool disposed;

        public void SetProgressHandler(ProgressHandler handler) => progressHandler = handler;

        /// <summary>
        /// Writes an image to the camera with this USB product id and serial number and returns
        /// when it is written; false, after a Failed report, when it could not be.
        /// </summary>
        public bool UpdateFirmware(int productId, string serialNumber, string fileName, FirmwareImageType imageType)
        {
            if (disposed || Interlocked.CompareExchange(ref busy, 1, 0) != 0)
            {
                return false;
            }

            Report(Status.Idle, 0);

            byte[] image;
            try
            {
                image = File.ReadAllBytes(fileName);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
            {
                return End(Status.Failed, 0);
            }

            if (image.Length == 0)
            {
                return End(Status.Failed, 0);
            }

            Report(Status.ConnectingDevice, 0);
            var device = HeadsetSimulatorClient.List().FirstOrDefault(d =>
                d.ProductId == productId && string.Equals(d.SerialNumber, serialNumber, StringComparison.OrdinalIgnoreCase));
            if (device == null)
            {
                return End(Status.Failed, 0);
            }

            var chunks = Math.Min((image.Length + ChunkSize - 1) / ChunkSize, 20);
            for (var chunk = 1; chunk <= chunks; chunk++)
            {
                Thread.Sleep(StepDelay);
                if (HeadsetSimulatorClient.Find(serialNumber) == null)
                {
                    return End(Status.Failed, 100 * (chunk - 1) / chunks);
                }

                Report(Status.Uploading, 100 * chunk / chunks);
            }

            if (imageType == FirmwareImageType.MainImage)
            {
                var version = FirmwareImage.FindVersion(image);
                if (version != null && !HeadsetSimulatorClient.SetFirmwareVersion(serialNumber, version))
                {
                    return End(Status.Failed, 100);
                }
            }

            return End(Status.Complete, 100);
        }

        public void Dispose()
        {
            disposed = true;
            progressHandler = null;
        }

        private void Report(Status status, int percent)
        {
            progressHandler?.Invoke(status, percent);
        }

        /// <summary>
        /// Ends the upload before the last report, so that the handler may start the next one.
        /// </summary>
        private bool End(Status status, int percent)
        {
            Interlocked.Exchange(ref busy, 0);
            Report(status, percent);
            return status == Status.Complete;
        }
    }
}
