namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    /// <summary>
    /// CRC-16/CCITT (polynomial 0x1021, most significant bit first). The caller passes the running
    /// value, starting from 0xFFFF, so several buffers can be chained.
    /// </summary>
    internal static class Crc16
    {
        private const int Polynomial = 0x1021;

        public static int Update(int crc, byte[] data, int length)
        {
            for (var i = 0; i < length; i++)
            {
                crc ^= data[i] << 8;
                for (var bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (crc << 1) ^ Polynomial : crc << 1;
                }
                crc &= 0xFFFF;
            }
            return crc;
        }
    }
}
