namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Represents the allowed subcommands for the FILE command.
    /// </summary>
    /// <remarks>
    /// This class implements the typesafe enum pattern.
    /// http://www.javapractices.com/topic/TopicAction.do?Id=21
    /// </remarks>
    public class FILESubcommand : Subcommand
    {
        /// <summary>
        /// Write a file.
        /// </summary>
        public static readonly FILESubcommand WRITE = new FILESubcommand(Command.FILE, 0x00, "WRITE", new PacketType[] { PacketType.Write, PacketType.Reply, PacketType.Event });

        /// <summary>
        /// Read a file.
        /// </summary>
        public static readonly FILESubcommand READ = new FILESubcommand(Command.FILE, 0x01, "READ", new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Gets the file size.
        /// </summary>
        public static readonly FILESubcommand GET_SIZE = new FILESubcommand(Command.FILE, 0x02, "GET_SIZE", new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Gets a directory listing.
        /// </summary>
        public static readonly FILESubcommand GET_DIR = new FILESubcommand(Command.FILE, 0x03, "GET_DIR", new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Deletes a file.
        /// </summary>
        public static readonly FILESubcommand DELETE = new FILESubcommand(Command.FILE, 0x04, "DELETE", new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Reads the directory, but includes extended formatting. Note that this subcommand is not used when sent from the PC to the UCM.
        /// </summary>
        public static readonly FILESubcommand GET_DETAILED_DIR = new FILESubcommand(Command.FILE, 0x05, "GET_DETAILED_DIR", new PacketType[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// This subcommand is used for diagnostic messages. This subcommand can be used by the UCM to send messages to the PC. It can also be used by the PC to write on the UCM.
        /// </summary>
        public static readonly FILESubcommand DIAGNOSTIC = new FILESubcommand(Command.FILE, 0x06, "DIAGNOSTIC", new PacketType[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// Initializes a new instance of the <see cref="FILESubcommand"/> class.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="id">The id.</param>
        /// <param name="name">The name.</param>
        /// <param name="supportedAttributes">An array of allowed attributes.</param>
        private FILESubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }
    }
}
