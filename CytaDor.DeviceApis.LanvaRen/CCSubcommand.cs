/*
 * Lists the subcommands under Command.CC as static readonly CCSubcommand objects, each pairing an
 * id and a name with a packet-type array that goes to the Subcommand base. The private constructor
 * limits instances to these fields. Ids fall in three runs, 1 to 16, 32 to 38 and 48 to 49, and
 * the ids between the runs are unused.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class CCSubcommand : Subcommand {

        /// <summary>
        /// Only the static fields below call this, always with Command.CC, so each instance reports
        /// the same parent command.
        /// </summary>
        private CCSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {}


        /// <summary>
        /// Every CC entry passes new PacketType[1], a one-element array whose single slot holds
        /// PacketType's default (zero) value. The AT entries instead list named packet types.
        /// </summary>
        public static readonly CCSubcommand HOOK_OFF = new CCSubcommand(Command.CC, 1, "HOOK_OFF", new PacketType[1]);
        public static readonly CCSubcommand REDIAL = new CCSubcommand(Command.CC, 2, "REDIAL", new PacketType[1]);
        public static readonly CCSubcommand FLASH = new CCSubcommand(Command.CC, 3, "FLASH", new PacketType[1]);
        public static readonly CCSubcommand REJECT_CALL = new CCSubcommand(Command.CC, 4, "REJECT_CALL", new PacketType[1]);
        public static readonly CCSubcommand AUDIO_TRANSFER = new CCSubcommand(Command.CC, 5, "AUDIO_TRANSFER", new PacketType[1]);
        public static readonly CCSubcommand ANSWER_CALL = new CCSubcommand(Command.CC, 6, "ANSWER_CALL", new PacketType[1]);
        public static readonly CCSubcommand END_CALL = new CCSubcommand(Command.CC, 7, "END_CALL", new PacketType[1]);
        public static readonly CCSubcommand END_CALL_AO = new CCSubcommand(Command.CC, 8, "END_CALL_AO", new PacketType[1]);
        public static readonly CCSubcommand CHANGE_TARGET = new CCSubcommand(Command.CC, 9, "CHANGE_TARGET", new PacketType[1]);
        public static readonly CCSubcommand PARK_CALL_AO = new CCSubcommand(Command.CC, 10, "PARK_CALL_AO", new PacketType[1]);
        public static readonly CCSubcommand SET_BRIDGING = new CCSubcommand(Command.CC, 11, "SET_BRIDGING", new PacketType[1]);
        public static readonly CCSubcommand TOGGLE_PARK = new CCSubcommand(Command.CC, 12, "TOGGLE_PARK", new PacketType[1]);
        public static readonly CCSubcommand HUB_TAP = new CCSubcommand(Command.CC, 13, "HUB_TAP", new PacketType[1]);
        public static readonly CCSubcommand HUB_DTAP = new CCSubcommand(Command.CC, 14, "HUB_DTAP", new PacketType[1]);
        public static readonly CCSubcommand HUB_PRESS = new CCSubcommand(Command.CC, 15, "HUB_PRESS", new PacketType[1]);
        public static readonly CCSubcommand PSEUDO_CALL = new CCSubcommand(Command.CC, 16, "PSEUDO_CALL", new PacketType[1]);
        /// <summary>
        /// Id 32 starts a second run after 16, leaving 17 to 31 unassigned.
        /// </summary>
        public static readonly CCSubcommand CALL_STATUS = new CCSubcommand(Command.CC, 32, "CALL_STATUS", new PacketType[1]);
        /// <summary>
        /// The name AUDIO_STATUS also belongs to an HSUSubcommand, and FLASH above also names a
        /// DECT_TESTSubcommand. The owning class and its Command tell such entries apart, because
        /// the name string alone does not.
        /// </summary>
        public static readonly CCSubcommand AUDIO_STATUS = new CCSubcommand(Command.CC, 33, "AUDIO_STATUS", new PacketType[1]);
        public static readonly CCSubcommand TARGET_STATUS = new CCSubcommand(Command.CC, 34, "TARGET_STATUS", new PacketType[1]);
        public static readonly CCSubcommand CALLER_ID_STATUS = new CCSubcommand(Command.CC, 35, "CALLER_ID_STATUS", new PacketType[1]);
        public static readonly CCSubcommand FULL_CALL_STATUS = new CCSubcommand(Command.CC, 36, "FULL_CALL_STATUS", new PacketType[1]);
        public static readonly CCSubcommand SILENCE_RINGER = new CCSubcommand(Command.CC, 37, "SILENCE_RINGER", new PacketType[1]);
        public static readonly CCSubcommand CHANGE_FOCUS = new CCSubcommand(Command.CC, 38, "CHANGE_FOCUS", new PacketType[1]);
        /// <summary>
        /// A third run begins at 48 after 38, leaving 39 to 47 unassigned.
        /// </summary>
        public static readonly CCSubcommand REGISTER_PC = new CCSubcommand(Command.CC, 48, "REGISTER_PC", new PacketType[1]);
        public static readonly CCSubcommand DEREGISTER_PC = new CCSubcommand(Command.CC, 49, "DEREGISTER_PC", new PacketType[1]);
        
    }
    
}
