/*
 * Announces the file size as command 1, packed as a 4-byte little-endian payload.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    class StartPacket : CommandPacket
    {
        private const int CmdStart = 1;
        private const int FileSizeInfo = 4;

        /// <summary>
        /// Only the low 32 bits are kept, so 0x1_0000_0010 becomes 10 00 00 00.
        /// </summary>
        public StartPacket(long fileSize)
        {
            data = new byte[FileSizeInfo];
            data[0] = (byte) (fileSize & 0xFF);
            data[1] = (byte) ((fileSize >> 8) & 0xFF);
            data[2] = (byte) ((fileSize >> 16) & 0xFF);
            data[3] = (byte) ((fileSize >> 24) & 0xFF);
        }

        protected override int CommandId => CmdStart;
    }
}
