/*
 * Defines the seven Command.SYSMON subcommands, with ids 0 through 6, whose packet types differ.
 * GET and the three SUPPORTED members list Read and Reply, while SET and SUBSCRIBE list only
 * Write. GETEVENT passes a one-element array that holds the default PacketType value.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class SYSMONSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so these seven fields are the only instances.
        /// </summary>
        private SYSMONSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly SYSMONSubcommand SUPPORTEDGET = new SYSMONSubcommand(Command.SYSMON, 0, "SUPPORTEDGET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly SYSMONSubcommand GET = new SYSMONSubcommand(Command.SYSMON, 1, "GET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly SYSMONSubcommand GETEVENT = new SYSMONSubcommand(Command.SYSMON, 2, "GETEVENT", new PacketType[1]);

        public static readonly SYSMONSubcommand SUPPORTEDSET = new SYSMONSubcommand(Command.SYSMON, 3, "SUPPORTEDSET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// SET (4) and SUBSCRIBE (6) are the only members in this class that declare Write alone,
        /// without Read or Reply.
        /// </summary>
        public static readonly SYSMONSubcommand SET = new SYSMONSubcommand(Command.SYSMON, 4, "SET", new PacketType[1] { PacketType.Write });

        public static readonly SYSMONSubcommand SUPPORTEDSUBSCRIBE = new SYSMONSubcommand(Command.SYSMON, 5, "SUPPORTEDSUBSCRIBE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly SYSMONSubcommand SUBSCRIBE = new SYSMONSubcommand(Command.SYSMON, 6, "SUBSCRIBE", new PacketType[1] { PacketType.Write });
    }
}
