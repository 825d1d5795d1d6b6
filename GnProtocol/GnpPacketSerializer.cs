/*
 * Converts between GnpPacket objects and the wire frame: a five-byte header (destination, source,
 * sequence number, combined length/type byte, command) followed by up to 58 data bytes. Serialize
 * validates and packs, while Deserialize unpacks the same layout and tolerates input shorter than
 * the header claims.
 */
using System;

namespace GnProtocol
{
    public static class GnpPacketSerializer
    {
        public static byte[] Serialize(GnpPacket packet)
        {
            if (packet.DestinationAddress == 0)
                throw new ArgumentOutOfRangeException("packet", "Destination address cannot be 0");

            int dataBytes = packet.Data == null ? 0 : packet.Data.Length;
            // The length field has six bits, so the whole frame, header included, is capped at 63
            // bytes, leaving 58 for data.
            if (dataBytes + 5 > 63)
                throw new ArgumentOutOfRangeException("packet", "Max. data size exceeded");

            var output = new byte[5 + dataBytes];
            output[0] = packet.DestinationAddress;                          // Destination address
            output[1] = packet.SourceAddress;                               // Source address
            output[2] = packet.SequenceNumber;                              // ACK sequence number
            // The low six bits hold the total frame length and the top two the packet type, so 3
            // data bytes with type value 1 give 8 | 64 = 0x48.
            output[3] = (byte)((dataBytes + 5) | ((int)packet.Type << 6));  // Length
            output[4] = (byte)packet.Command;                               // Command

            // If data exists, copy it at the end.
            if (packet.Data != null)
            {
                packet.Data.CopyTo(output, 5);
            }

            return output;
        }

        public static GnpPacket Deserialize(byte[] input)
        {
            if (input.Length < 5)
                return null;

            var packet = new GnpPacket();
            packet.DestinationAddress = input[0];            // Destination address
            packet.SourceAddress = input[1];                 // Source address
            packet.SequenceNumber = input[2];                // ACK sequence number
            packet.Command = input[4];                       // Command

            byte type = input[3];
            packet.Length = (byte)(type & 0x3F);      // Length
            var dataBytes = Math.Max(packet.Length - 5, 0);
            packet.Type = (GnpPacket.PacketType)(type >> 6);

            // If data exists, copy it.
            if (dataBytes > 0)
            {
                packet.Data = new byte[dataBytes];
                // Data is sized from the header length but filled only from bytes actually
                // received, so a header claiming 10 bytes in an 8-byte input leaves the last 2
                // data bytes zero.
                var nbBytes = Math.Min(dataBytes, input.Length - 5);
                Array.ConstrainedCopy(input, 5, packet.Data, 0, nbBytes);
            }

            return packet;
        }
    }
}
