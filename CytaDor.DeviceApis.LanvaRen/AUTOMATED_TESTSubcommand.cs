/*
 * Lists the fifteen subcommands of Command.AUTOMATED_TEST as static instances. Each gives the
 * Subcommand base the parent command, an id, a name and the packet types it accepts. Ids run from
 * 0 through 14 in declaration order, with no gaps or repeats, and each name string equals its
 * field name. Every member declares the same two packet types, Read followed by Reply, each in its
 * own newly allocated array.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class AUTOMATED_TESTSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the only AUTOMATED_TESTSubcommand objects are the fifteen
        /// static fields below.
        /// </summary>
        private AUTOMATED_TESTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// Id 0 opens the sequence. The ids here are distinct, so the next unused id after
        /// DEL_LINK_KEY (14) is 15.
        /// </summary>
        public static readonly AUTOMATED_TESTSubcommand INQ_SCAN = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 0, "INQ_SCAN", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// REMOTE_NAME (id 1) and READ_REMOTE_NAME (id 11) are separate members with their own ids,
        /// despite their similar names.
        /// </summary>
        public static readonly AUTOMATED_TESTSubcommand REMOTE_NAME = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 1, "REMOTE_NAME", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand BOND = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 2, "BOND", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand CONNECT = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 3, "CONNECT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand SCAN_MODE = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 4, "SCAN_MODE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand EVENT = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 5, "EVENT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// OPEN_SCO is id 6 and CLOSE_SCO is id 9. Those ids are not adjacent, so an open member
        /// and its close member cannot be paired by adding one to the id. OPEN_A2DP (12) and
        /// CLOSE_A2DP (13), by contrast, are adjacent.
        /// </summary>
        public static readonly AUTOMATED_TESTSubcommand OPEN_SCO = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 6, "OPEN_SCO", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand SET_INDICATOR = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 7, "SET_INDICATOR", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand ACL_STATE = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 8, "ACL_STATE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand CLOSE_SCO = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 9, "CLOSE_SCO", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand RESET = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 10, "RESET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand READ_REMOTE_NAME = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 11, "READ_REMOTE_NAME", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand OPEN_A2DP = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 12, "OPEN_A2DP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AUTOMATED_TESTSubcommand CLOSE_A2DP = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 13, "CLOSE_A2DP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// DEL_LINK_KEY closes the sequence at id 14 with the same Read and Reply packet types as
        /// every other member in this class.
        /// </summary>
        public static readonly AUTOMATED_TESTSubcommand DEL_LINK_KEY = new AUTOMATED_TESTSubcommand(Command.AUTOMATED_TEST, 14, "DEL_LINK_KEY", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
