/*
 * Wraps one slice of a firmware image with its zero-based chunk number and serializes it as a
 * four-byte header followed by the data.
 */
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class FileChunk : PacketData
    {
        private readonly byte[] data;
        private readonly int partitionChunksDone;

        public FileChunk(byte[] data, int partitionChunksDone)
        {
            this.data = data;
            this.partitionChunksDone = partitionChunksDone;
        }

        public byte[] ChunkData => data;
        public int SequenceNumber => partitionChunksDone;

        protected override byte[] Serialize()
        {
            // The header holds the chunk number's low byte, then its high byte (chunk 300 gives
            // 44, 1), then the data length in one byte, then a zero byte.
            var serialized = new byte[data.Length + 4];
            serialized[0] = (byte)(partitionChunksDone % 256);
            serialized[1] = (byte)(partitionChunksDone / 256);
            serialized[2] = (byte)data.Length;
            serialized[3] = 0;
            System.Array.Copy(data, 0, serialized, 4, data.Length);
            return serialized;
        }
    }
}
