/*
 * Runs the over-the-air update of one partition on a device. UpdateAsync reads the file and
 * selects the partition when one is given. It then starts the update and waits for the erase
 * event, sends the CRC info and the chunks, waits for the verify status, and writes the software
 * version. firmwareFile and chunkIterator are set by the first step and used by every later one,
 * so the steps only work in this order. Chunks go out in batches of up to PreloadCount, and the
 * device must acknowledge the last chunk number of a batch before the next batch starts.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareFiles;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class Partition : IPartition, IDisposable
    {
        private readonly ILogger logger;
        private readonly IGnpDevice device;
        private readonly PartitionFile partitionFile;
        private readonly ProtocolConfiguration configuration;
        private readonly int partitionNumber;

        /// <summary>
        /// These stay null until ReadPartitionFileData runs; the iterator's position moves with
        /// each chunk sent and is the only progress state.
        /// </summary>
        private FirmwareFile firmwareFile;
        private FirmwareFileChunkIterator chunkIterator;

        public event PartitionProgressHandler ProgressChanged;

        public Partition(ILogger logger, IGnpDevice device, PartitionFile partitionFile, ProtocolConfiguration configuration)
        {
            this.logger = logger;
            this.device = device;
            this.partitionFile = partitionFile;
            this.configuration = configuration;
            // When no partition is given, 0 appears only in log text, and SelectPartitionAsync
            // sends nothing.
            this.partitionNumber = partitionFile.Partition ?? 0;
        }

        public async Task<PartitionUpdateStats> UpdateAsync()
        {
            logger.LogDebug($"Starting update of partition {partitionNumber}");

            ReadPartitionFileData();
            await SelectPartitionAsync();
            await EraseFlashAsync();
            await TransferFileChunksAsync();
            await SendSoftwareVersionToDeviceAsync();

            // Reports the whole file size in bytes, and only after the version write has
            // succeeded.
            return new PartitionUpdateStats(firmwareFile.Size);
        }

        public void Dispose()
        {
        }

        private void ReadPartitionFileData()
        {
            firmwareFile = FirmwareFile.LoadFrom(partitionFile);
            // The iterator throws ArgumentOutOfRangeException here if TransferChunkSize is zero or
            // less.
            chunkIterator = firmwareFile.CreateIterator(configuration.TransferChunkSize);
        }

        private async Task SelectPartitionAsync()
        {
            // GetCrc computes the CRC at this point; WriteCrcInfoToDeviceAsync later reuses the
            // cached value.
            logger.LogDebug($"Filename: {partitionFile.Filename}, size: {firmwareFile.Size}, partition: {partitionNumber}, chunks to transfer: {chunkIterator.TotalChunks}, file CRC: {firmwareFile.GetCrc():X}, preload count: {configuration.PreloadCount}");

            if (partitionFile.Partition.HasValue)
            {
                await device.SelectPartitionAsync(new Raw(new byte[] { (byte)partitionNumber }));
            }
        }

        private async Task EraseFlashAsync()
        {
            logger.LogDebug("Waiting for flash erase completed event");
            // The handle is created before the start command is sent, so an erase-done event that
            // arrives at once is still caught; the wait is bounded by FlashEraseEventTimeout.
            using (IPacketWaitHandle eraseDone = device.CreateEventWaitHandle(FWUSubcommand.BC_OTA_FLASH_ERASE_DONE))
            {
                await device.StartOtaUpdateAsync();
                await eraseDone.Wait(configuration.FlashEraseEventTimeout, "Flash erase timeout");

                logger.LogDebug($"GNP_FWU_BC_OTA_FLASH_ERASE_DONE event received for partition {partitionNumber}");
            }
        }

        private async Task WriteCrcInfoToDeviceAsync()
        {
            await device.SendCrcAsync(
                new CrcData(
                    crc: firmwareFile.GetCrc(),
                    partitionChunksTotal: chunkIterator.TotalChunks,
                    preloadCount: configuration.PreloadCount,
                    extendedChunkNumbers: configuration.ExtendedChunkNumbers)
            );
        }

        private async Task TransferFileChunksAsync()
        {
            // Opened around the whole transfer, so the verify-status event is caught even if it
            // closely follows the last acknowledgment.
            using (IPacketWaitHandle statusVerified = device.CreateEventWaitHandle(FWUSubcommand.BC_OTA_VERIFY_STATUS))
            {
                await TransferInitialFileChunkAsync();
                await TransferRemainingFileChunksAsync();
                await VerifyTransferAsync(statusVerified);
            }
        }

        /// <summary>
        /// Sends the CRC info, then chunk 0, and waits for any preload event; unlike the batch
        /// waits, this one does not check the chunk number.
        /// </summary>
        private async Task TransferInitialFileChunkAsync()
        {
            using (IPacketWaitHandle writeAcknowledged = device.CreateEventWaitHandle(FWUSubcommand.BC_OTA_WRITE_BLOCK_PRELOAD))
            {
                await WriteCrcInfoToDeviceAsync();

                logger.LogDebug("Sending initial partition chunk");

                await TransferNextFileChunkAsync();
                await writeAcknowledged.Wait(configuration.PreloadEventTimeout, "Preload event timeout");
            }
        }

        private async Task TransferRemainingFileChunksAsync()
        {
            logger.LogDebug($"Transfer remaining {chunkIterator.RemainingChunks} file chunks.");

            // For example, 250 chunks with PreloadCount 100 go out as chunk 0 alone, then batches
            // of 100, 100 and 49, acknowledged at chunks 100, 200 and 249.
            while (chunkIterator.HasMore)
            {
                int chunksToTransfer = Math.Min(configuration.PreloadCount, chunkIterator.RemainingChunks);

                var timer = Stopwatch.StartNew();

                logger.LogDebug($"Transfering {chunksToTransfer} partition chunks for partition {partitionNumber}");

                await TransferFileChunkBatchAsync(chunksToTransfer);

                logger.LogDebug($"Batch completed in {timer.Elapsed}. Transferred {chunkIterator.CurrentChunkNr} chunks out of {chunkIterator.TotalChunks} for partition {partitionNumber}");
            }
        }

        private async Task TransferFileChunkBatchAsync(int chunksToTransfer)
        {
            // Computed before sending, because CurrentChunkNr moves past the batch as its chunks
            // go out.
            int lastChunkOfBatch = chunkIterator.CurrentChunkNr + chunksToTransfer - 1;

            using (IPacketWaitHandle transferAcknowledged = CreateChunkAcknowledgmentWaitHandle(lastChunkOfBatch))
            {
                await TransferNextFileChunksAsync(chunksToTransfer);
                // Progress is reported once the batch is sent, before its acknowledgment arrives.
                ProgressChanged?.Invoke(chunkIterator.ProcessedBytes, FirmwareUpdateProgressStatus.UpdateInProgress, "Transferring firmware");
                await WaitForChunkAcknowledgement(transferAcknowledged, lastChunkOfBatch);
            }
        }

        private IPacketWaitHandle CreateChunkAcknowledgmentWaitHandle(int chunkNumber)
        {
            // Reads the event payload as a chunk number and returns true only for the expected
            // one; an acknowledgment for any other chunk is logged and the wait goes on.
            return device.CreateEventWaitHandle(FWUSubcommand.BC_OTA_WRITE_BLOCK_PRELOAD, p =>
            {
                var chunkNumberFromAck = Long.From(p);
                bool expectedChunkNumberAck = (chunkNumberFromAck.Value == chunkNumber);

                if (!expectedChunkNumberAck)
                    logger.LogDebug($"Expecting acknowledgment of chunk {chunkNumber}, but received {chunkNumberFromAck}");

                return expectedChunkNumberAck;
            });
        }

        private async Task WaitForChunkAcknowledgement(IPacketWaitHandle transferAcknowledged, int lastChunkOfBatch)
        {
            logger.LogDebug($"Waiting for device to ack chunk {lastChunkOfBatch}");

            await transferAcknowledged.Wait(configuration.PreloadEventTimeout, "Preload event timeout");

            logger.LogDebug($"Device acknowledged receiving chunk no. {lastChunkOfBatch}");
        }

        private async Task VerifyTransferAsync(IPacketWaitHandle statusVerified)
        {
            logger.LogDebug($"Waiting for transfer verified event for partition {partitionNumber}");

            ProgressChanged?.Invoke(chunkIterator.ProcessedBytes, FirmwareUpdateProgressStatus.UpdateInProgress, "Verifying new firmware");

            // The first payload byte is the status, and only zero lets the update continue.
            byte status = (await statusVerified.Wait(configuration.TransferVerifiedEventTimeout, "Firmware verification event timeout")).Data[0];

            logger.LogDebug($"GNP_FWU_BC_OTA_VERIFY_STATUS event received - status = {status} for partition {partitionNumber}");

            if (status != 0)
            {
                throw new FirmwareUpdateFailedException("Firmware verification failed");
            }
        }

        private async Task SendSoftwareVersionToDeviceAsync()
        {
            // Any failure of the version write is rethrown as SoftwareVersionWriteException, with
            // the cause kept as the inner exception.
            try
            {
                await device.SendSoftwareVersionAsync(new SoftwareVersion(partitionFile.Version, partitionFile.LanguageId));
            }
            catch (Exception e)
            {
                throw new SoftwareVersionWriteException(e);
            }
        }

        private async Task TransferNextFileChunksAsync(int chunksToTransfer)
        {
            for (int i = 0; i < chunksToTransfer; i++)
            {
                await TransferNextFileChunkAsync();
            }
        }

        private async Task TransferNextFileChunkAsync()
        {
            // The iterator advances only after the send completes, so if the send throws, the
            // position still names the unsent chunk.
            FileChunk chunk = chunkIterator.GetCurrentChunk();
            await device.SendFileChunkAsync(chunk);
            chunkIterator.MoveToNextChunk();
        }
    }
}
