/*
 * Cuts a byte array into fixed-size chunks, all full except possibly the last, and keeps a
 * zero-based position that only moves forward.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater;

namespace CytaDor.DeviceApis.FirmwareUpdate.FirmwareFiles
{
    internal class FirmwareFileChunkIterator
    {
        private readonly byte[] data;
        private readonly int chunkSize;
        private int currentChunk;

        public FirmwareFileChunkIterator(byte[] data, int chunkSize)
        {
            if (chunkSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(chunkSize), "Chunk size must be greater than 0.");
            }

            this.data = data ?? throw new ArgumentNullException(nameof(data));
            this.chunkSize = chunkSize;
        }

        /// <summary>
        /// Uses ceiling division: 105 bytes with chunk size 52 gives (105 + 51) / 52 = 3 chunks,
        /// the last holding 1 byte; empty data gives 0.
        /// </summary>
        public int TotalChunks => (data.Length + chunkSize - 1) / chunkSize;

        public int CurrentChunkNr => currentChunk;

        public FileChunk GetCurrentChunk()
        {
            int remainingBytes = data.Length - currentChunk * chunkSize;
            int chunkDataSize = Math.Min(remainingBytes, chunkSize);

            int offset = currentChunk * chunkSize;
            // Past the end, the offset or length goes out of range and this constructor throws
            // ArgumentOutOfRangeException; on empty data at position 0 it yields an empty chunk.
            var chunkData = new ReadOnlySpan<byte>(data, offset, chunkDataSize);

            return new FileChunk(chunkData.ToArray(), currentChunk);
        }

        public bool MoveToNextChunk()
        {
            currentChunk++;
            return HasMore;
        }

        /// <summary>
        /// Clamped to the data length: after all 3 chunks of the 105-byte example, 156 becomes 105.
        /// </summary>
        internal long ProcessedBytes => Math.Min(data.Length, currentChunk * chunkSize);

        public bool HasMore => currentChunk < TotalChunks;

        public int RemainingChunks => TotalChunks - currentChunk;
    }
}
