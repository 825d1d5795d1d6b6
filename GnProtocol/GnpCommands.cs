using System;

namespace GnProtocol
{
    /// <summary>
    /// Codes carried in the data of a NACK reply; 0x00 means no error and the custom codes run from
    /// 0xF3 to 0xFF.
    /// </summary>
    public enum NackSubcommand
    {
        GNP_NACK_NO_ERROR_CODE = 0x00,       // 0

        /* Custom Error Codes */
        GNP_NACK_BAD_STATE = 0xF3,           // 243 State machine was in an invalid state to handle the request
        GNP_NACK_TRANSMIT_FAILED = 0xF4,     // 244 Failed to transmit packet
        GNP_NACK_ILLEGAL_ADDR = 0xF5,        // 245 Packet address is invalid
        GNP_NACK_UNKNOWN_CMD = 0xF6,         // 246 Packet command is invalid
        GNP_NACK_FILE_NOT_FOUND = 0xF7,      // 247 GNP_CMD_FILE_XFER command failed when accessing the file name
        GNP_NACK_INTERNAL_ERROR = 0xF8,      // 248 Internal coding error or unexpected state
        GNP_NACK_REPLY_ERROR = 0xF9,         // 249 Failed to reply to command
        GNP_NACK_ILLEGAL_PARAM = 0xFA,       // 250 Invalid parameter passed to function
        GNP_NACK_OUT_OF_SEQUENCE = 0xFB,     // 251 Reply packet sequence does not match
        GNP_NACK_NO_SPACE = 0xFC,            // 252 No more room to store current packet
        GNP_NACK_ACCESS_DENIED = 0xFD,       // 253 Accessed file access rights are not sufficient
        GNP_NACK_NO_MORE_DATA = 0xFE,        // 254 Insufficient data in the current packet
        GNP_NACK_UNKNOWN_SUB_CMD = 0xFF,     // 255 Packet subcommand is invalid
    };

    /// <summary>
    /// Shared request and event templates plus command identifiers; the packets are static and
    /// their Data arrays are not copied, so modifying one changes it for every user.
    /// </summary>
    public static class GnpCommands
    {
        /// <summary>
        /// Device event whose first data byte is 0x01; the detach event differs only in that byte,
        /// 0x02.
        /// </summary>
        public static readonly GnpPacket GnpDeviceAttachEvent = new GnpPacket()
        {
            Command = DEVICE,
            Type = GnpPacket.PacketType.Event,
            Data = new byte[] { 0x01, 0x05, 0x00 }
        };

        public static readonly GnpPacket GnpDeviceDetachEvent = new GnpPacket()
        {
            Command = DEVICE,
            Type = GnpPacket.PacketType.Event,
            Data = new byte[] { 0x02, 0x05, 0x00 }
        };

        /// <summary>
        /// Ident reads are told apart only by the single data byte, which selects the field: 0x00
        /// name, 0x01 id, 0x02 type, 0x03 version, 0x15 audio name.
        /// </summary>
        public static readonly GnpPacket GnpIdentName = new GnpPacket()
        {
            Command = IDENT,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[1]
        };

        public static readonly GnpPacket GnpIdentId = new GnpPacket()
        {
            Command = IDENT,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[] { 0x01 }
        };

        public static readonly GnpPacket GnpIdentType = new GnpPacket()
        {
            Command = IDENT,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[] { 0x02 }
        };

        public static readonly GnpPacket GnpIdentVersion = new GnpPacket()
        {
            Command = IDENT,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[] { 0x03 }
        };

        public static readonly GnpPacket GnpIdentAudioName = new GnpPacket()
        {
            Command = IDENT,
            Type = GnpPacket.PacketType.Read,
            Data = new byte[] { 0x15 }
        };

        /// <summary>
        /// Command codes fit in one byte because the serializer writes Command into a single byte
        /// of the header.
        /// </summary>
        public const byte IDENT = 0x02;
        public const byte DFU = 0x07;
        public const byte DEVICE = 0x0D;
        public const byte FWU = 0x0F;
        public const byte STATUS = 0x12;
        public const byte CONFIG = 0x13;
    }
}
