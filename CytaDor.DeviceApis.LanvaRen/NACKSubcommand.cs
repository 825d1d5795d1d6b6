namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// NACK subcommands: the error code a device puts in the subcommand byte of a NACK reply. The
    /// ids are the GNP NACK codes; 0x00 means no error code, the custom codes run from 0xF3 to 0xFF.
    /// </summary>
    public class NACKSubcommand : Subcommand
    {
        private NACKSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly NACKSubcommand NO_ERROR_CODE = new NACKSubcommand(Command.NACK, 0x00, nameof(NO_ERROR_CODE), new[] { PacketType.Reply });
        /// <summary>State machine was in an invalid state to handle the request.</summary>
        public static readonly NACKSubcommand BAD_STATE = new NACKSubcommand(Command.NACK, 0xF3, nameof(BAD_STATE), new[] { PacketType.Reply });
        /// <summary>Failed to transmit packet.</summary>
        public static readonly NACKSubcommand TRANSMIT_FAILED = new NACKSubcommand(Command.NACK, 0xF4, nameof(TRANSMIT_FAILED), new[] { PacketType.Reply });
        /// <summary>Packet address is invalid.</summary>
        public static readonly NACKSubcommand ILLEGAL_ADDR = new NACKSubcommand(Command.NACK, 0xF5, nameof(ILLEGAL_ADDR), new[] { PacketType.Reply });
        /// <summary>Packet command is invalid.</summary>
        public static readonly NACKSubcommand UNKNOWN_CMD = new NACKSubcommand(Command.NACK, 0xF6, nameof(UNKNOWN_CMD), new[] { PacketType.Reply });
        /// <summary>The file command failed when accessing the file name.</summary>
        public static readonly NACKSubcommand FILE_NOT_FOUND = new NACKSubcommand(Command.NACK, 0xF7, nameof(FILE_NOT_FOUND), new[] { PacketType.Reply });
        /// <summary>Internal coding error or unexpected state.</summary>
        public static readonly NACKSubcommand INTERNAL_ERROR = new NACKSubcommand(Command.NACK, 0xF8, nameof(INTERNAL_ERROR), new[] { PacketType.Reply });
        /// <summary>Failed to reply to command.</summary>
        public static readonly NACKSubcommand REPLY_ERROR = new NACKSubcommand(Command.NACK, 0xF9, nameof(REPLY_ERROR), new[] { PacketType.Reply });
        /// <summary>Invalid parameter passed to function.</summary>
        public static readonly NACKSubcommand ILLEGAL_PARAM = new NACKSubcommand(Command.NACK, 0xFA, nameof(ILLEGAL_PARAM), new[] { PacketType.Reply });
        /// <summary>Reply packet sequence does not match.</summary>
        public static readonly NACKSubcommand OUT_OF_SEQUENCE = new NACKSubcommand(Command.NACK, 0xFB, nameof(OUT_OF_SEQUENCE), new[] { PacketType.Reply });
        /// <summary>No more room to store current packet.</summary>
        public static readonly NACKSubcommand NO_SPACE = new NACKSubcommand(Command.NACK, 0xFC, nameof(NO_SPACE), new[] { PacketType.Reply });
        /// <summary>Accessed file access rights are not sufficient.</summary>
        public static readonly NACKSubcommand ACCESS_DENIED = new NACKSubcommand(Command.NACK, 0xFD, nameof(ACCESS_DENIED), new[] { PacketType.Reply });
        /// <summary>Insufficient data in the current packet.</summary>
        public static readonly NACKSubcommand NO_MORE_DATA = new NACKSubcommand(Command.NACK, 0xFE, nameof(NO_MORE_DATA), new[] { PacketType.Reply });
        /// <summary>Packet subcommand is invalid.</summary>
        public static readonly NACKSubcommand UNKNOWN_SUB_CMD = new NACKSubcommand(Command.NACK, 0xFF, nameof(UNKNOWN_SUB_CMD), new[] { PacketType.Reply });
    }
}
