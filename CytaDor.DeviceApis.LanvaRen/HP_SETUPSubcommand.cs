/*
 * Defines the nine Command.HP_SETUP subcommands as static instances with ids 1 through 9; no
 * member uses id 0. Every member passes the Subcommand base its parent command, its id, a name
 * equal to its field name, and the packet types Read and Reply.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class HP_SETUPSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so only this class creates instances, and the nine fields
        /// are the whole set.
        /// </summary>
        private HP_SETUPSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// Numbering starts at 1 here, unlike most of the other subcommand classes in this
        /// namespace. An id of 0 under HP_SETUP therefore matches none of these fields.
        /// </summary>
        public static readonly HP_SETUPSubcommand START_AUTO_TEST = new HP_SETUPSubcommand(Command.HP_SETUP, 1, "START_AUTO_TEST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand AUTO_TEST_RESULT = new HP_SETUPSubcommand(Command.HP_SETUP, 2, "AUTO_TEST_RESULT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand START_DIAL_TONE_TEST = new HP_SETUPSubcommand(Command.HP_SETUP, 3, "START_DIAL_TONE_TEST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand DIAL_TONE_TEST_RESULT = new HP_SETUPSubcommand(Command.HP_SETUP, 4, "DIAL_TONE_TEST_RESULT", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand ABORT_AUTO_TEST = new HP_SETUPSubcommand(Command.HP_SETUP, 5, "ABORT_AUTO_TEST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand PLAY_DTMF_TONE = new HP_SETUPSubcommand(Command.HP_SETUP, 6, "PLAY_DTMF_TONE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// INIT_AUTO_TEST has id 7, which is higher than START_AUTO_TEST (1) and ABORT_AUTO_TEST
        /// (5). Sorting these members by id therefore does not put the init member first.
        /// </summary>
        public static readonly HP_SETUPSubcommand INIT_AUTO_TEST = new HP_SETUPSubcommand(Command.HP_SETUP, 7, "INIT_AUTO_TEST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand SET_AUTO_PERMUTATION_SWITCH = new HP_SETUPSubcommand(Command.HP_SETUP, 8, "SET_AUTO_PERMUTATION_SWITCH", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly HP_SETUPSubcommand SET_AUTO_SETUP_TEST_MODE = new HP_SETUPSubcommand(Command.HP_SETUP, 9, "SET_AUTO_SETUP_TEST_MODE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
