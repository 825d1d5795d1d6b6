/*
 * Defines the five Command.FLASH subcommands with ids 0 through 4. They are read (0), then
 * WRITE_BEGIN, WRITE_DATA and WRITE_END (1, 2, 3), and finally ERASE (4). Each passes Read and
 * Reply to the Subcommand base.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class FLASHSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so these five fields are the only FLASH subcommands.
        /// </summary>
        private FLASHSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The field and its name are both the lowercase read, kept as written. A case-sensitive
        /// match on any other spelling would miss it.
        /// </summary>
        public static readonly FLASHSubcommand read = new FLASHSubcommand(Command.FLASH, 0, "read", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly FLASHSubcommand WRITE_BEGIN = new FLASHSubcommand(Command.FLASH, 1, "WRITE_BEGIN", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly FLASHSubcommand WRITE_DATA = new FLASHSubcommand(Command.FLASH, 2, "WRITE_DATA", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly FLASHSubcommand WRITE_END = new FLASHSubcommand(Command.FLASH, 3, "WRITE_END", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly FLASHSubcommand ERASE = new FLASHSubcommand(Command.FLASH, 4, "ERASE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
