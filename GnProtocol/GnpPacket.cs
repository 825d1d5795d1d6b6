namespace GnProtocol
{
    /// <summary>
    /// One GN protocol packet of the older synchronous API; its fields are set by the caller before
    /// sending and by GnpPacketSerializer.Deserialize on receipt.
    /// </summary>
    public class GnpPacket
    {
        /// <summary>
        /// Kept in the top two bits of the length byte, so the values run from 0 to 3.
        /// </summary>
        public enum PacketType
        {
            Event = 0,
            Read = 1,
            Write = 2,
            Reply = 3
        }

        public byte DestinationAddress { get; set; }

        public byte SourceAddress { get; set; }

        /// <summary>
        /// Zero is replaced by the transport with the next sequence number when sent.
        /// </summary>
        public byte SequenceNumber { get; set; }

        /// <summary>
        /// Total length, header included, as read from the wire.
        /// </summary>
        public byte Length { get; set; }

        public PacketType Type { get; set; }

        public byte Command { get; set; }

        public byte[] Data { get; set; }
    }
}
