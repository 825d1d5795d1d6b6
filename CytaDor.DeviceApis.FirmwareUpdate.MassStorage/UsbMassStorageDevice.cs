/*
 * Copies a file onto a mounted drive in the background. CopyToDrive hands the copy to a
 * thread-pool task and returns at once, so both events are raised on that task's thread. Copy
 * writes 64 KiB blocks, raising progress after each one, and raises completion only if no handler
 * cancels.
 */
using System.IO;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.MassStorage
{
    /// <summary>
    /// A mounted USB drive, reached through its root folder.
    /// </summary>
    public class UsbMassStorageDevice : IMassStorageDevice
    {
        private const int BlockSize = 64 * 1024;

        public UsbMassStorageDevice(string rootDirectory)
        {
            RootDirectory = rootDirectory;
        }

        public event FileCopyProgressChangeDelegate OnFileCopyProgressChanged;

        public event FileCopyCompleteDelegate OnFileCopyComplete;

        public string RootDirectory { get; }

        public void CopyToDrive(string sourceFilePath, string destinationFileName)
        {
            Task.Run(() => Copy(sourceFilePath, Path.Combine(RootDirectory, destinationFileName)));
        }

        /// <summary>
        /// Copies block by block, reporting after each block; a cancel from a progress handler
        /// stops the copy without completion.
        /// </summary>
        private void Copy(string sourceFilePath, string destinationFilePath)
        {
            using (var source = File.OpenRead(sourceFilePath))
            using (var destination = File.Create(destinationFilePath))
            {
                var buffer = new byte[BlockSize];
                long length = source.Length;
                long copied = 0;
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    destination.Write(buffer, 0, read);
                    copied += read;

                    bool cancel = false;
                    // The percentage is cumulative: for a 100,000-byte file, the first block gives
                    // 65,536 * 100 / 100,000 = 65.536 and the second gives 100.
                    OnFileCopyProgressChanged?.Invoke(length == 0 ? 100.0 : copied * 100.0 / length, ref cancel);
                    if (cancel)
                    {
                        // Leaves without Flush or completion; the partly written file stays on the
                        // drive once the streams are disposed.
                        return;
                    }
                }

                destination.Flush();
            }

            // Raised after both streams are disposed, so handlers see the file closed.
            OnFileCopyComplete?.Invoke();
        }
    }
}
