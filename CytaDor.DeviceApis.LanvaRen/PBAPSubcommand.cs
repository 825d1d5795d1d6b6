/*
 * Defines the eight Command.PBAP subcommands as static instances with ids 1 through 8, none at 0.
 * Each passes the Subcommand base its parent command, its id, a name equal to the field name, and
 * Read and Reply as packet types.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class PBAPSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the eight fields below are the only PBAP subcommands.
        /// </summary>
        private PBAPSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }
        /// <summary>
        /// The first id is 1, so an id of 0 under PBAP maps to none of these members.
        /// </summary>
        public static readonly PBAPSubcommand SET_PHONEBOOK = new PBAPSubcommand(Command.PBAP, 1, "SET_PHONEBOOK", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand PULL_VCARD_LIST = new PBAPSubcommand(Command.PBAP, 2, "PULL_VCARD_LIST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand PULL_VCARD_ENTRY = new PBAPSubcommand(Command.PBAP, 3, "PULL_VCARD_ENTRY", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand PULL_PHONEBOOK = new PBAPSubcommand(Command.PBAP, 4, "PULL_PHONEBOOK", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand DATA = new PBAPSubcommand(Command.PBAP, 5, "DATA", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand CONNECT = new PBAPSubcommand(Command.PBAP, 6, "CONNECT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// CONNECT (6) and CONNECT_REPLY (7) are separate members with adjacent ids, and each
        /// declares its own Read and Reply packet types.
        /// </summary>
        public static readonly PBAPSubcommand CONNECT_REPLY = new PBAPSubcommand(Command.PBAP, 7, "CONNECT_REPLY", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly PBAPSubcommand DISCONNECT = new PBAPSubcommand(Command.PBAP, 8, "DISCONNECT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
