/*
 * Lists, deletes and writes files on a device over the GN protocol interface by building raw FILE
 * subcommand packets and parsing their replies. Name lookups fetch the whole directory each time:
 * a first-block read gives the count, then one read per entry. Deletion returns a DeleteHandle for
 * polling. Writing may delete and wait first, then sends a start packet and numbered blocks of up
 * to 55 bytes, checking cancellation after each block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.ModelBase;

using FileInfo = CytaDor.DeviceApis.LanvaRen.Extensions.Files.FileInfo;

namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
    public class GnpFileService : IGnpFileService
    {
        private const byte FIRST_BLOCK = 0;

        private const byte NEXT_BLOCK = 1;

        private const byte CANCEL = 2;

        /// <summary>
        /// A 120-byte file therefore goes out as blocks of 55, 55 and 10 bytes, each after two
        /// header bytes.
        /// </summary>
        private const byte MAX_FILEDATA_BYTES_PER_BLOCK = 55;

        private readonly IGnProtocol gnpInterface;

        public GnpFileService(IGnProtocol gnpInterface)
        {
            this.gnpInterface = gnpInterface;
        }

        /// <summary>
        /// Returns None when no listed name matches exactly; otherwise it sends the delete and
        /// returns without waiting for the device to finish.
        /// </summary>
        public async Task<Option<DeleteHandle>> DeleteFileIfExistsAsync(Address gnpDestinationAddress, string filename)
        {
            var file = await GetFileInfoAsync(gnpDestinationAddress, filename);
            if (file != null)
            {
                return Option.Some(await DeleteFileAsync(gnpDestinationAddress, file));
            }

            return Option.None<DeleteHandle>();
        }

        public async Task<DeleteHandle> DeleteFileAsync(Address gnpDestinationAddress, FileInfo file)
        {
            byte[] filenameData = Encoding.ASCII.GetBytes(file.Name);
            // The payload is a length byte followed by the ASCII name, so "a.txt" becomes 5 and
            // then the five name bytes.
            byte[] deleteData = new byte[filenameData.Length + 1];
            deleteData[0] = (byte)(0 | filenameData.Length);
            Array.Copy(filenameData, 0, deleteData, 1, filenameData.Length);

            var packet = GnpPacket.CreateWritePacket(FILESubcommand.DELETE, gnpDestinationAddress, new Raw(deleteData));
            await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(packet);

            return new DeleteHandle(gnpInterface, gnpDestinationAddress, file);
        }

        /// <summary>
        /// Throws FileNotFoundException for a missing path and reads the whole file into memory.
        /// Only the file name, without its directory, is sent.
        /// </summary>
        public async Task WriteFileAsync(Address gnpDestinationAddress, string filepath, FileWriteOptions options)
        {
            if (!File.Exists(filepath))
            {
                throw new FileNotFoundException();
            }

            var filename = Path.GetFileName(filepath);
            byte[] data = File.ReadAllBytes(filepath);

            await WriteFileAsync(gnpDestinationAddress, filename, data, options);
        }

        public async Task WriteFileAsync(Address gnpDestinationAddress, string filename, byte[] fileData,
            FileWriteOptions options)
        {
            // Deletion must finish before the start packet goes out, so the handle is polled here
            // with these options as the progress sink.
            if (options.DeleteExistingFile)
            {
                var deleteHandleOption = await DeleteFileIfExistsAsync(gnpDestinationAddress, filename);
                var deleteHandle = deleteHandleOption.SomeOrDefault();
                if (deleteHandle != null)
                {
                    await deleteHandle.AwaitFileDeletionAsync(options);
                }
            }

            byte[] filenameData = Encoding.ASCII.GetBytes(filename);
            // Byte 0 is the name length plus 4, bytes 1 to 4 hold the data length high byte first,
            // and the name follows; e.g. "log" with 1000 bytes gives 7, 0, 0, 3, 0xE8 and then the
            // name.
            byte[] startWriteData = new byte[filenameData.Length + 5];
            startWriteData[0] = (byte)(0 | (filenameData.Length + 4));
            startWriteData[1] = (byte)((fileData.Length >> 24) & 0xFF);
            startWriteData[2] = (byte)((fileData.Length >> 16) & 0xFF);
            startWriteData[3] = (byte)((fileData.Length >> 8) & 0xFF);
            startWriteData[4] = (byte)(fileData.Length & 0xFF);
            Array.Copy(filenameData, 0, startWriteData, 5, filenameData.Length);

            var startPacket = GnpPacket.CreateWritePacket(FILESubcommand.WRITE, gnpDestinationAddress, new Raw(startWriteData));
            await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(startPacket);

            var bytesWritten = 0;
            byte sequenceNumber = 0;
            // Progress counts bytes against the full length. Empty data skips the loop, so nothing
            // is reported.
            var progressMonitor = new ProgressMonitor(options.ProgressHandler, fileData.Length);
            int blockCount = 0;

            while (bytesWritten < fileData.Length)
            {
                var bytesInThisBlock = Math.Min(fileData.Length - bytesWritten, MAX_FILEDATA_BYTES_PER_BLOCK);

                byte[] continueData = new byte[bytesInThisBlock + 2];
                // The header byte ORs 0x40 with the block length plus 1 for the sequence byte,
                // which wraps from 255 to 0; 55 bytes give 0x78.
                continueData[0] = (byte)(0x40 | (bytesInThisBlock + 1));
                continueData[1] = sequenceNumber;
                Array.Copy(fileData, bytesWritten, continueData, 2, bytesInThisBlock);

                GnpPacket packet;

                // blockCount is read before it is incremented, so block 0 and every
                // SyncBlockCount-th block wait for a reply while the others go out as events; with
                // SendAsEvent false every block waits. SyncBlockCount must be nonzero here because
                // it is the divisor.
                if (options.SendAsEvent && (blockCount++ % options.SyncBlockCount) != 0)
                {
                    packet = GnpPacket.CreateEventPacket(FILESubcommand.WRITE, gnpDestinationAddress, new Raw(continueData));
                    await gnpInterface.SendGnProtocolPacketAsync(packet);
                }
                else
                {
                    packet = GnpPacket.CreateWritePacket(FILESubcommand.WRITE, gnpDestinationAddress, new Raw(continueData));
                    await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(packet);
                }

                bytesWritten += bytesInThisBlock;
                sequenceNumber++;

                progressMonitor.SetCurrent(bytesWritten);

                if (options.CancellationToken.IsCancellationRequested && bytesWritten < fileData.Length)
                {
                    try
                    {
                        // The check runs only while data remains. The one-byte cancel is
                        // acknowledged before the loop stops; if sending it throws, the loop sends
                        // the next block and checks again.
                        byte[] cancelData = new byte[1] { 0x80 };
                        var cancelPacket = GnpPacket.CreateWritePacket(FILESubcommand.WRITE, gnpDestinationAddress, new Raw(cancelData));
                        await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(cancelPacket);
                    }
                    catch
                    {
                        continue;
                    }

                    break;
                }
            }
        }

        private async Task<FileListing> GetFileListingAsync(Address gnpDestinationAddress)
        {
            byte[] firstBlock = new byte[1] { FIRST_BLOCK };
            var firstPacket = GnpPacket.CreateReadPacket(FILESubcommand.GET_DIR, gnpDestinationAddress, new Raw(firstBlock));
            var firstResponse = await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(firstPacket);

            // Byte 1 of this reply is the file count, 0 to 255.
            return new FileListing(firstResponse.Data[1]);
        }

        public async Task<IReadOnlyList<FileInfo>> GetFileInfoAsync(Address gnpDestinationAddress)
        {
            List<FileInfo> fileInfo = new List<FileInfo>();

            var listing = await GetFileListingAsync(gnpDestinationAddress);

            // Every entry uses the same request, so entries depend only on the order of these
            // reads after the listing call.
            for (int i = 0; i < listing.NumberOfFiles; i++)
            {
                byte[] nextFileInfoBlock = new byte[1] { 0x40 };
                var nextFilePacket = GnpPacket.CreateReadPacket(FILESubcommand.GET_DIR, gnpDestinationAddress, new Raw(nextFileInfoBlock));
                var nextFileResponse = await gnpInterface.SendGnProtocolPacketAndWaitForResponseAsync(nextFilePacket);

                // The name is this value minus 24 bytes long and starts at byte 25; the MD5 is
                // bytes 5 to 20 and the size is bytes 21 to 24, high byte first. E.g. 30 means a
                // 6-byte name.
                int nameBytes = nextFileResponse.Data[0] & 0x3F;
                int size = (nextFileResponse.Data[21] << 24) |
                           (nextFileResponse.Data[22] << 16) |
                           (nextFileResponse.Data[23] << 8) |
                           nextFileResponse.Data[24];

                byte[] md5checksum = new byte[16];
                Array.Copy(nextFileResponse.Data.ToArray(), 5, md5checksum, 0, 16);

                var fileRecord = new FileInfo(Encoding.ASCII.GetString(nextFileResponse.Data.ToArray(), 25, nameBytes - 24), size, md5checksum);

                fileInfo.Add(fileRecord);
            }

            return fileInfo.AsReadOnly();
        }

        /// <summary>
        /// Case-sensitive exact match that returns the first hit, or null when nothing matches.
        /// </summary>
        public async Task<FileInfo> GetFileInfoAsync(Address gnpDestinationAddress, string filename)
        {
            var files = await GetFileInfoAsync(gnpDestinationAddress);
            return files.FirstOrDefault(f => f.Name == filename);
        }
    }
}
