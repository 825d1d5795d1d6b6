/*
 * Declares the subcommands of Command.HSU as static readonly HSUSubcommand objects. Each holds an
 * id, a name equal to its field name and a packet-type array, all passed to the Subcommand base.
 * The private constructor means these fields are the only instances. Ids come in three runs, 1 to
 * 18, 33 to 40 and 49 to 61, and every entry passes new PacketType[1], a one-element array holding
 * PacketType's default value.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class HSUSubcommand : Subcommand {

        /// <summary>
        /// Reached only from the field initializers below, each passing Command.HSU, so every
        /// instance reports HSU as its parent command.
        /// </summary>
        private HSUSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {}


        /// <summary>
        /// The first run starts at 1, so id 0 is unassigned in this class, unlike the AT, DECT_TEST
        /// and HEADSET_BASE sets, which begin at 0.
        /// </summary>
        public static readonly HSUSubcommand PAIR = new HSUSubcommand(Command.HSU, 1, "PAIR", new PacketType[1]);
        public static readonly HSUSubcommand RECONNECT = new HSUSubcommand(Command.HSU, 2, "RECONNECT", new PacketType[1]);
        public static readonly HSUSubcommand MUTE = new HSUSubcommand(Command.HSU, 3, "MUTE", new PacketType[1]);
        public static readonly HSUSubcommand SETVOL = new HSUSubcommand(Command.HSU, 4, "SETVOL", new PacketType[1]);
        public static readonly HSUSubcommand CALL_ACTIVITY_STATUS = new HSUSubcommand(Command.HSU, 5, "CALL_ACTIVITY_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand PAIR_MOBILE = new HSUSubcommand(Command.HSU, 6, "PAIR_MOBILE", new PacketType[1]);
        public static readonly HSUSubcommand DISCONNECT = new HSUSubcommand(Command.HSU, 7, "DISCONNECT", new PacketType[1]);
        public static readonly HSUSubcommand ROUTE_AUDIO = new HSUSubcommand(Command.HSU, 8, "ROUTE_AUDIO", new PacketType[1]);
        public static readonly HSUSubcommand UNROUTE_AUDIO = new HSUSubcommand(Command.HSU, 9, "UNROUTE_AUDIO", new PacketType[1]);
        public static readonly HSUSubcommand ACTIVE_PROFILE = new HSUSubcommand(Command.HSU, 10, "ACTIVE_PROFILE", new PacketType[1]);
        public static readonly HSUSubcommand MUTE_REMINDER_INTERVAL = new HSUSubcommand(Command.HSU, 11, "MUTE_REMINDER_INTERVAL", new PacketType[1]);
        public static readonly HSUSubcommand INTELLITONE_LEVEL = new HSUSubcommand(Command.HSU, 12, "INTELLITONE_LEVEL", new PacketType[1]);
        public static readonly HSUSubcommand CANCEL_PAIR_MOBILE = new HSUSubcommand(Command.HSU, 13, "CANCEL_PAIR_MOBILE", new PacketType[1]);
        /// <summary>
        /// Each initializer allocates its own array, so no two entries share the same packet-type
        /// array instance.
        /// </summary>
        public static readonly HSUSubcommand SET_RECORDING_STATE = new HSUSubcommand(Command.HSU, 14, "SET_RECORDING_STATE", new PacketType[1]);
        public static readonly HSUSubcommand IGNORE_HEADSET = new HSUSubcommand(Command.HSU, 15, "IGNORE_HEADSET", new PacketType[1]);
        public static readonly HSUSubcommand AUDIO_SETUP_MODE = new HSUSubcommand(Command.HSU, 16, "AUDIO_SETUP_MODE", new PacketType[1]);
        public static readonly HSUSubcommand CONFIGURE_HEADSET = new HSUSubcommand(Command.HSU, 17, "CONFIGURE_HEADSET", new PacketType[1]);
        public static readonly HSUSubcommand MESSAGE_WAITING = new HSUSubcommand(Command.HSU, 18, "MESSAGE_WAITING", new PacketType[1]);
        /// <summary>
        /// The second run begins at 33, not 32 as in CCSubcommand, leaving 19 to 32 unassigned.
        /// </summary>
        public static readonly HSUSubcommand PAIR_STATUS = new HSUSubcommand(Command.HSU, 33, "PAIR_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand CONNECTED_STATUS = new HSUSubcommand(Command.HSU, 34, "CONNECTED_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand MUTED_STATUS = new HSUSubcommand(Command.HSU, 35, "MUTED_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand VOLUME_STATUS = new HSUSubcommand(Command.HSU, 36, "VOLUME_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand PAIR_MOBILE_STATUS = new HSUSubcommand(Command.HSU, 37, "PAIR_MOBILE_STATUS", new PacketType[1]);
        /// <summary>
        /// AUDIO_STATUS also names a CCSubcommand with id 33. The two differ by class and Command,
        /// so compare instances or commands rather than name strings alone.
        /// </summary>
        public static readonly HSUSubcommand AUDIO_STATUS = new HSUSubcommand(Command.HSU, 38, "AUDIO_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand RECORDING_STATUS = new HSUSubcommand(Command.HSU, 39, "RECORDING_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand CONFERENCE_STATUS = new HSUSubcommand(Command.HSU, 40, "CONFERENCE_STATUS", new PacketType[1]);
        /// <summary>
        /// The third run starts at 49, leaving 41 to 48 unassigned, and continues without gaps up
        /// to 61.
        /// </summary>
        public static readonly HSUSubcommand BATTERY_STATUS = new HSUSubcommand(Command.HSU, 49, "BATTERY_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand DOCKED_STATUS = new HSUSubcommand(Command.HSU, 50, "DOCKED_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand UNDOCKED_STATUS = new HSUSubcommand(Command.HSU, 51, "UNDOCKED_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand SOUNDMODE_STATUS = new HSUSubcommand(Command.HSU, 52, "SOUNDMODE_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand RUN_MODE_STATUS = new HSUSubcommand(Command.HSU, 53, "RUN_MODE_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand BOOM_ARM_STATUS = new HSUSubcommand(Command.HSU, 54, "BOOM_ARM_STATUS", new PacketType[1]);
        public static readonly HSUSubcommand UNPAIR_ALL = new HSUSubcommand(Command.HSU, 55, "UNPAIR_ALL", new PacketType[1]);
        public static readonly HSUSubcommand SIDETONE_LEVEL = new HSUSubcommand(Command.HSU, 56, "SIDETONE_LEVEL", new PacketType[1]);
        public static readonly HSUSubcommand MOTION_SENSOR = new HSUSubcommand(Command.HSU, 57, "MOTION_SENSOR", new PacketType[1]);
        public static readonly HSUSubcommand LOCKED_IND = new HSUSubcommand(Command.HSU, 58, "LOCKED_IND", new PacketType[1]);
        public static readonly HSUSubcommand SOUND_EVENT = new HSUSubcommand(Command.HSU, 59, "SOUND_EVENT", new PacketType[1]);
        public static readonly HSUSubcommand STOP_SOUND_EVENT = new HSUSubcommand(Command.HSU, 60, "STOP_SOUND_EVENT", new PacketType[1]);
        /// <summary>
        /// CORE_READY holds the highest HSU id, 61. Nothing in this class rejects a repeated id, so
        /// a new entry should use one not listed above.
        /// </summary>
        public static readonly HSUSubcommand CORE_READY = new HSUSubcommand(Command.HSU, 61, "CORE_READY", new PacketType[1]);
        
    }
    
}
