namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// MSTEAMS Subcommands.
    /// </summary>
    public class MSTEAMSSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so these four fields are the complete MSTEAMS set. MSG_QUERY
        /// is the only entry here that lists both Read/Reply and Write.
        /// </summary>
        private MSTEAMSSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The MSG QUERY subcommand.
        /// </summary>
        public static readonly MSTEAMSSubcommand MSG_QUERY = new MSTEAMSSubcommand(Command.MSTEAMS, 0x00, "MSG_QUERY", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The BUTTON EVENT subcommand.
        /// </summary>
        public static readonly MSTEAMSSubcommand BUTTON_EVENT = new MSTEAMSSubcommand(Command.MSTEAMS, 0x01, "BUTTON_EVENT", new PacketType[1]);

        /// <summary>
        /// The TELEMETRY EVENT subcommand.
        /// </summary>
        public static readonly MSTEAMSSubcommand TELEMETRY_EVENT = new MSTEAMSSubcommand(Command.MSTEAMS, 0x02, "TELEMETRY_EVENT", new PacketType[1]);

        /// <summary>
        /// The DEVICE QUERY subcommand.
        /// </summary>
        public static readonly MSTEAMSSubcommand DEVICE_QUERY = new MSTEAMSSubcommand(Command.MSTEAMS, 0x03, "DEVICE_QUERY", new[] { PacketType.Read, PacketType.Reply });
    }
}
