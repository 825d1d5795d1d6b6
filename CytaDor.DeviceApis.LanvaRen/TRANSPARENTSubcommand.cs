/*
 * Defines the five Command.TRANSPARENT subcommands, with ids 0 through 4. Each hands the
 * Subcommand base its command, id, name and packet types. AUDIOPROCESS_PARAMS is the only member
 * that lists four types (Write, Read, Reply and Event); the other four list Read and Reply.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class TRANSPARENTSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the five fields are the only instances.
        /// </summary>
        private TRANSPARENTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The four packet types are passed in the order Write, Read, Reply, Event, so this array
        /// starts with Write, while every other member here starts with Read.
        /// </summary>
        public static readonly TRANSPARENTSubcommand AUDIOPROCESS_PARAMS = new TRANSPARENTSubcommand(Command.TRANSPARENT, 0, "AUDIOPROCESS_PARAMS", new PacketType[4]
        {
            PacketType.Write,
            PacketType.Read,
            PacketType.Reply,
            PacketType.Event
        });

        public static readonly TRANSPARENTSubcommand RESOUND = new TRANSPARENTSubcommand(Command.TRANSPARENT, 1, "RESOUND", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly TRANSPARENTSubcommand DSP = new TRANSPARENTSubcommand(Command.TRANSPARENT, 2, "DSP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly TRANSPARENTSubcommand DECT = new TRANSPARENTSubcommand(Command.TRANSPARENT, 3, "DECT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly TRANSPARENTSubcommand AUDIOPROCESS_VERSION = new TRANSPARENTSubcommand(Command.TRANSPARENT, 4, "AUDIOPROCESS_VERSION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
