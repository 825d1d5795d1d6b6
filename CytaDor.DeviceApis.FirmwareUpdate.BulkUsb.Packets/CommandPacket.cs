/*
 * Serializes an outgoing command into one fixed 512-byte frame. The frame holds the magic byte,
 * the command id, the little-endian payload length, a CRC and then the payload, with unused bytes
 * left zero.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    abstract class CommandPacket : Packet
    {
        protected byte[] data = new byte[0];

        protected abstract int CommandId { get; }

        /// <summary>
        /// With a 4-byte payload the header reads AA, id, 04 00, CRC low, CRC high. A payload over
        /// 506 bytes does not fit after the header, and CopyTo throws.
        /// </summary>
        public byte[] GetBytes()
        {
            var result = new byte[PacketSize];
            result[0] = Magic;
            result[1] = (byte) CommandId;
            result[2] = (byte) (data.Length & 0xFF);
            result[3] = (byte) ((data.Length >> 8) & 0xFF);
            var crc = CalculateCrc(data, CommandId);
            result[4] = (byte) (crc & 0xFF);
            result[5] = (byte) ((crc >> 8) & 0xFF);
            if (data.Length > 0)
            {
                data.CopyTo(result, HeaderSize);
            }
            return result;
        }

        /// <summary>
        /// Seeds Crc16 with 0xFFFF and feeds the command byte, both length bytes low first, then
        /// the payload, so the magic byte is not covered.
        /// </summary>
        private static int CalculateCrc(byte[] data, int cmd)
        {
            var len = data.Length;
            return Crc16.Update(
                Crc16.Update(
                    Crc16.Update(
                        0xFFFF, new [] {(byte) cmd}, sizeof(byte)), 
                    new [] {(byte) (len & 0xFF), (byte) ((len >> 8) & 0xFF)}, sizeof(ushort)), 
                data, len);
        }

        public override string ToString()
        {
            return BitConverter.ToString(GetBytes()).Replace("-", "");
        }
    }
}
