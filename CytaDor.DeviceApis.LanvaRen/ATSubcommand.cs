/*
 * Defines the fixed set of subcommands that belong to Command.AT. Each one is a static readonly
 * ATSubcommand carrying a numeric id, a name string and the packet types it goes with. The
 * constructor is private, so these fields are the only instances, and callers use these shared
 * objects rather than building their own. All values are handed to the Subcommand base through the
 * constructor chain, and the field initializers run in the order written when the class is
 * initialized.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Adds no fields or methods of its own; everything an instance holds is passed straight to the
    /// Subcommand base constructor.
    /// </summary>
    public class ATSubcommand : Subcommand {

        /// <summary>
        /// Private, so no code outside this class can create an AT subcommand. Every call below
        /// passes Command.AT, which ties each entry to the same parent command.
        /// </summary>
        private ATSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {}


        /// <summary>
        /// Ids 0 through 25 run without gaps, and each name string repeats its field name. All of
        /// these entries list Read and Reply as their packet types, each in its own newly allocated
        /// array. Nothing in this class rejects a repeated id, so a new entry needs an id not
        /// already used here.
        /// </summary>
        public static readonly ATSubcommand CME_ERROR = new ATSubcommand(Command.AT, 0, "CME_ERROR", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CIND_ALL_REQ = new ATSubcommand(Command.AT, 1, "CIND_ALL_REQ", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CIND_STATUS_GET = new ATSubcommand(Command.AT, 2, "CIND_STATUS_GET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CIND_STATUS_SET = new ATSubcommand(Command.AT, 3, "CIND_STATUS_SET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CIEV = new ATSubcommand(Command.AT, 4, "CIEV", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_MODES = new ATSubcommand(Command.AT, 5, "ERROR_REP_MODES", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_MODE_VAL = new ATSubcommand(Command.AT, 6, "ERROR_REP_MODE_VAL", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_MODE_VAL_SET = new ATSubcommand(Command.AT, 7, "ERROR_REP_MODE_VAL_SET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_SUPPORTED_MODES = new ATSubcommand(Command.AT, 8, "ERROR_REP_SUPPORTED_MODES", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_VAL_SUPPORTED_MODES = new ATSubcommand(Command.AT, 9, "ERROR_REP_VAL_SUPPORTED_MODES", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ERROR_REP_SET_SUPPORTED_MODE = new ATSubcommand(Command.AT, 10, "ERROR_REP_SET_SUPPORTED_MODE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand COPS_PRESENT_OPS = new ATSubcommand(Command.AT, 11, "COPS_PRESENT_OPS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand COPS_PRESENT_OPS_GET = new ATSubcommand(Command.AT, 12, "COPS_PRESENT_OPS_GET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand COPS_PRESENT_OPS_SET = new ATSubcommand(Command.AT, 13, "COPS_PRESENT_OPS_SET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CNUM_GET = new ATSubcommand(Command.AT, 14, "CNUM_GET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CLCC_GET = new ATSubcommand(Command.AT, 15, "CLCC_GET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand VTS_SET = new ATSubcommand(Command.AT, 16, "VTS_SET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand ATD_DIAL = new ATSubcommand(Command.AT, 17, "ATD_DIAL", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand DEBUG = new ATSubcommand(Command.AT, 18, "DEBUG", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand SET_HFP_APPROVAL_MODE = new ATSubcommand(Command.AT, 19, "SET_HFP_APPROVAL_MODE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand SET_CLIP_DATA = new ATSubcommand(Command.AT, 20, "SET_CLIP_DATA", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CLOSE_SCO = new ATSubcommand(Command.AT, 21, "CLOSE_SCO", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand REJECT_REDIAL = new ATSubcommand(Command.AT, 22, "REJECT_REDIAL", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand SEND_CALL_WAITING = new ATSubcommand(Command.AT, 23, "SEND_CALL_WAITING", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand CLCC_SET = new ATSubcommand(Command.AT, 24, "CLCC_SET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly ATSubcommand OPEN_SCO = new ATSubcommand(Command.AT, 25, "OPEN_SCO", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// The id jumps from 25 to 32, leaving 26 to 31 unassigned. This is the only AT entry whose
        /// packet types are Event, Write and Reply instead of Read and Reply.
        /// </summary>
        public static readonly ATSubcommand TRANSPARENT = new ATSubcommand(Command.AT, 32, "TRANSPARENT", new PacketType[] { PacketType.Event, PacketType.Write, PacketType.Reply });
        
    }
    
}
