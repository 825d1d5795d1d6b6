/*
 * Puts a local file on the device under a given name, and skips the transfer when the device
 * already holds a copy whose MD5 matches the local bytes. Execute reads the whole file and asks
 * the file service for the device copy's checksum. If needed it writes the data, then reads the
 * checksum again and throws FileCorruptedException on a mismatch. Progress from the file service's
 * write is forwarded through the handler saved at the start of Execute.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    internal class CopyFileTask : IFwuTask
    {
        private readonly ILogger logger;
        private readonly CancellationToken token;
        private readonly Address gnpAddress;
        private readonly string filePath;
        private readonly string fileName;
        private readonly IGnpFileService fileService;

        private TaskProgressHandler progressHandler;

        internal CopyFileTask(ILogger logger, CancellationToken token, Address gnpAddress, string filePath, string fileName, IGnpFileService fileService)
        {
            this.logger = logger;
            this.token = token;
            this.gnpAddress = gnpAddress;
            this.filePath = filePath;
            this.fileName = fileName;
            this.fileService = fileService;
        }

        public async Task Execute(TaskProgressHandler handler)
        {
            // Kept in a field because FileWriteProgressHandler, which is handed to the file
            // service below, forwards through it.
            progressHandler = handler;

            var fileData = File.ReadAllBytes(filePath);
            var info = await fileService.GetFileInfoAsync(gnpAddress, fileName);
            
            // When the service returns no info, no comparison is made and the file is written.
            if (info != null && FileMatches(fileData, info.Md5Checksum))
            {
                logger.LogDebug($"Matching file {fileName} found on device.");
                progressHandler?.Invoke(this, 100, "File is already on device");
                return;
            }

            logger.LogDebug($"No matching file {fileName} found on device. Starting file transfer.");

            await fileService.WriteFileAsync(gnpAddress, fileName, fileData, new FileWriteOptions
            {
                CancellationToken = token,
                DeleteExistingFile = false,
                ProgressHandler = FileWriteProgressHandler,
                SendAsEvent = true,
                SyncBlockCount = 100
            });

            logger.LogDebug("File transfer complete");

            info = await fileService.GetFileInfoAsync(gnpAddress, fileName);
            // A missing checksum after the write counts as corruption, so FileMatches is never
            // called with a null hash.
            if (info?.Md5Checksum == null || !FileMatches(fileData, info?.Md5Checksum))
            {
                throw new FileCorruptedException();
            }			

            logger.LogDebug("File integrity check complete");
        }

        public Task DeviceAdded(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }

        public Task DeviceRemoved(UsbHidDeviceInfo device)
        {
            return Task.CompletedTask;
        }

        private void FileWriteProgressHandler(int percent, int current, int total)
        {
            logger.LogDebug($"Copying file to device. {percent}% complete. {current} / {total}.");
            progressHandler?.Invoke(this, percent, "Copying...");
        }

        /// <summary>
        /// Hashes the local bytes with MD5 and compares the result with the device hash element by
        /// element, so the lengths must match as well.
        /// </summary>
        private static bool FileMatches(byte[] fileBytes, byte[] deviceHash)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(fileBytes).SequenceEqual(deviceHash);
            }
        }
    }
}
