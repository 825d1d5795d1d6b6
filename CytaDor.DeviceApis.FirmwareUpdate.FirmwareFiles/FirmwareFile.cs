/*
 * Holds a whole firmware image in memory, loaded from a file path, and gives out its size, its CRC
 * and chunk iterators over the same bytes.
 */
using System;
using System.IO;
using CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater;

namespace CytaDor.DeviceApis.FirmwareUpdate.FirmwareFiles
{
    internal class FirmwareFile
    {
        private readonly byte[] data;
        private readonly Lazy<long> crc;

        public FirmwareFile(byte[] data)
        {
            this.data = data;
            // The CRC is computed on the first GetCrc call and reused by every later call.
            crc = new Lazy<long>(() => ChecksumCalculator.CalculateCrc(data));
        }

        public static FirmwareFile LoadFrom(PartitionFile partition)
        {
            return LoadFrom(partition.Filename);
        }

        public static FirmwareFile LoadFrom(string filename)
        {
            return new FirmwareFile(File.ReadAllBytes(filename));
        }

        public int Size => data.Length;

        public long GetCrc()
        {
            return crc.Value;
        }

        internal FirmwareFileChunkIterator CreateIterator(int chunkSize)
        {
            return new FirmwareFileChunkIterator(data, chunkSize);
        }
    }
}
