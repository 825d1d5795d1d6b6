namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// LOG commands.
    /// </summary>
    public class LOGSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the static fields are the whole LOG set. The EVENT_*
        /// entries pass an array of length one instead of a list of named packet kinds.
        /// </summary>
        private LOGSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The Status subcommand.
        /// </summary>
        public static readonly LOGSubcommand STATUS = new LOGSubcommand(Command.LOG, 0x00, "STATUS",
            new[] { PacketType.Write, PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The Event Bool subcommand.
        /// </summary>
        public static readonly LOGSubcommand EVENT_BOOL = new LOGSubcommand(Command.LOG, 0x01, "EVENT_BOOL", new PacketType[1]);

        /// <summary>
        /// The Event Byte subcommand.
        /// </summary>
        public static readonly LOGSubcommand EVENT_BYTE = new LOGSubcommand(Command.LOG, 0x02, "EVENT_BYTE", new PacketType[1]);

        /// <summary>
        /// The Event Int subcommand.
        /// </summary>
        public static readonly LOGSubcommand EVENT_INT = new LOGSubcommand(Command.LOG, 0x03, "EVENT_INT", new PacketType[1]);

        /// <summary>
        /// The Event Int2 subcommand.
        /// </summary>
        public static readonly LOGSubcommand EVENT_INT2 = new LOGSubcommand(Command.LOG, 0x04, "EVENT_INT2", new PacketType[1]);

        /// <summary>
        /// The Event Button Interaction subcommand.
        /// </summary>
        public static readonly LOGSubcommand EVENT_BUTTON_INTERACTION = new LOGSubcommand(Command.LOG, 0x05, "EVENT_BUTTON_INTERACTION", new PacketType[1]);
    }
}
