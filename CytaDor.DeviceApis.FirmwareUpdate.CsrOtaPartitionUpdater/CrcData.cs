/*
 * Builds the payload that announces a partition's CRC, its total chunk count and the preload count
 * before any chunk is sent. Serialize picks one of two little-endian layouts by the flag given at
 * construction.
 */
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class CrcData : PacketData
    {
        private const byte ExtendedChunkNumbersIndicator = 0x00;

        private readonly long crc;
        private readonly long partitionChunksTotal;
        private readonly int preloadCount;
        private readonly bool extendedChunkNumbers;

        public CrcData(long crc, long partitionChunksTotal, int preloadCount, bool extendedChunkNumbers)
        {
            this.crc = crc;
            this.partitionChunksTotal = partitionChunksTotal;
            this.preloadCount = preloadCount;
            this.extendedChunkNumbers = extendedChunkNumbers;
        }

        protected override byte[] Serialize()
        {
            // The default layout is 8 bytes: CRC (4), chunk total (2), preload count (2). The
            // extended layout is 12 bytes: CRC (4), two zero bytes, preload count (2), chunk total
            // (4). Each byte cast keeps only the low eight bits, so in the default layout a total
            // of 70000 (0x11170) goes out as 0x1170.
            if (!extendedChunkNumbers)
            {
                return SerializeDefaultChunkNumber();
            }

            return SerializeExtendedChunkNumbers();
        }

        private byte[] SerializeDefaultChunkNumber()
        {
            return new[]
            {
                (byte) crc,
                (byte) (crc >> 8),
                (byte) (crc >> 16),
                (byte) (crc >> 24),
                (byte) partitionChunksTotal,
                (byte) (partitionChunksTotal >> 8),
                (byte) preloadCount,
                (byte) (preloadCount >> 8)
            };
        }

        private byte[] SerializeExtendedChunkNumbers()
        {
            return new[]
            {
                (byte) crc,
                (byte) (crc >> 8),
                (byte) (crc >> 16),
                (byte) (crc >> 24),
                ExtendedChunkNumbersIndicator,
                (byte) 0,
                (byte) preloadCount,
                (byte) (preloadCount >> 8),
                (byte) partitionChunksTotal,
                (byte) (partitionChunksTotal >> 8),
                (byte) (partitionChunksTotal >> 16),
                (byte) (partitionChunksTotal >> 24)
            };
        }
    }
}
