/*
 * Enumerates the subcommands grouped under Command.DEVICE as shared static instances. Each is
 * built from Command.DEVICE, a hex id between 0x00 and 0x77, a name string identical to the field
 * name, and an array of the PacketType values listed for it. The private constructor passes these
 * straight to Subcommand, so the fields here form the class's whole set of instances. Ids rise in
 * field order but skip many values, such as 0x15, 0x18 and 0x27, so neither a field's position nor
 * the number of fields gives its id.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Adds no state or behaviour beyond its constructor and static fields; all per-instance data
    /// is held by Subcommand.
    /// </summary>
    public class DEVICESubcommand : Subcommand
    {
        /// <summary>
        /// Private, so only this class's own code can add members. Every field builds its own fresh
        /// array literal, so no two instances are handed the same array object.
        /// </summary>
        private DEVICESubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// Read paired with Reply, as here, is the most frequent shape in this list; every GET_
        /// field below uses exactly this pair.
        /// </summary>
        public static readonly DEVICESubcommand ATTACH_REQ = new DEVICESubcommand(Command.DEVICE, 0x00, "ATTACH_REQ", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// new PacketType[1] allocates one slot holding PacketType's default value 0, so the list
        /// has length one, not zero. DETACH_EVENT, the SEARCH_RESULT fields, the GATT_ result
        /// fields and several others use the same form.
        /// </summary>
        public static readonly DEVICESubcommand ATTACH_EVENT = new DEVICESubcommand(Command.DEVICE, 0x01, "ATTACH_EVENT", new PacketType[1]);
        public static readonly DEVICESubcommand DETACH_EVENT = new DEVICESubcommand(Command.DEVICE, 0x02, "DETACH_EVENT", new PacketType[1]);
        public static readonly DEVICESubcommand QUERY_ADDRESS = new DEVICESubcommand(Command.DEVICE, 0x03, "QUERY_ADDRESS", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Write paired with Event recurs for CONNECT_REQ, DISCONNECT_REQ, SET_WBS and several
        /// later actions. SET_SOFT_BUTTON and SET_ECHO_SUPPRESSOR pair Write with Reply instead, so
        /// the SET_ prefix does not decide the pair.
        /// </summary>
        public static readonly DEVICESubcommand CONNECT_REQ = new DEVICESubcommand(Command.DEVICE, 0x04, "CONNECT_REQ", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand DISCONNECT_REQ = new DEVICESubcommand(Command.DEVICE, 0x05, "DISCONNECT_REQ", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand GET_WBS = new DEVICESubcommand(Command.DEVICE, 0x06, "GET_WBS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SET_WBS = new DEVICESubcommand(Command.DEVICE, 0x07, "SET_WBS", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand GET_PROFILE_SUPPORT = new DEVICESubcommand(Command.DEVICE, 0x08, "GET_PROFILE_SUPPORT", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand GET_ACTUAL_PROFILE = new DEVICESubcommand(Command.DEVICE, 0x09, "GET_ACTUAL_PROFILE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SET_ACTUAL_PROFILE = new DEVICESubcommand(Command.DEVICE, 0x0A, "SET_ACTUAL_PROFILE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand GET_SOFT_BUTTON = new DEVICESubcommand(Command.DEVICE, 0x0B, "GET_SOFT_BUTTON", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SET_SOFT_BUTTON = new DEVICESubcommand(Command.DEVICE, 0x0C, "SET_SOFT_BUTTON", new PacketType[] { PacketType.Write, PacketType.Reply });
        public static readonly DEVICESubcommand GET_SOFT_BUTTON_FUNCTIONS = new DEVICESubcommand(Command.DEVICE, 0x0D, "GET_SOFT_BUTTON_FUNCTIONS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SET_PAIRING_COMMAND = new DEVICESubcommand(Command.DEVICE, 0x0E, "SET_PAIRING_COMMAND", new PacketType[] { PacketType.Write, PacketType.Event });
        /// <summary>
        /// AUTO_AUDIO_DETECTION is the first entry that lists three values, adding Write to the
        /// Read and Reply pair.
        /// </summary>
        public static readonly DEVICESubcommand AUTO_AUDIO_DETECTION = new DEVICESubcommand(Command.DEVICE, 0x0F, "AUTO_AUDIO_DETECTION", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DEVICESubcommand GET_PAIRING_STATUS = new DEVICESubcommand(Command.DEVICE, 0x10, "GET_PAIRING_STATUS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand GET_CONFIG_MODE_PERMISSION = new DEVICESubcommand(Command.DEVICE, 0x11, "GET_CONFIG_MODE_PERMISSION", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand END_CONFIG_MODE = new DEVICESubcommand(Command.DEVICE, 0x12, "END_CONFIG_MODE", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand FACTORY_DEFAULT = new DEVICESubcommand(Command.DEVICE, 0x13, "FACTORY_DEFAULT", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand FEATURE_MASK = new DEVICESubcommand(Command.DEVICE, 0x14, "FEATURE_MASK", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// No field uses 0x15, which lies between FEATURE_MASK (0x14) and PREPARE_RESTART (0x16).
        /// Anything that maps ids to fields cannot assume the range is contiguous or index these
        /// fields by position.
        /// </summary>
        public static readonly DEVICESubcommand PREPARE_RESTART = new DEVICESubcommand(Command.DEVICE, 0x16, "PREPARE_RESTART", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Lists Write alone, with no Reply or Event. PLAY_RINGTONE, PLAY_FEEDBACK_TONE, PLAY_TUNE,
        /// SEARCH_ENABLE, the AUDIO_STREAM_ pair and the ringtone start and stop fields share this
        /// one-value form.
        /// </summary>
        public static readonly DEVICESubcommand FACTORY_DEFAULT_NO_BOOT = new DEVICESubcommand(Command.DEVICE, 0x17, "FACTORY_DEFAULT_NO_BOOT", new PacketType[] { PacketType.Write });
        /// <summary>
        /// Ids 0x18 and 0x1B have no field: GET_ECHO_SUPPRESSOR (0x19) and SET_ECHO_SUPPRESSOR
        /// (0x1A) sit between those gaps.
        /// </summary>
        public static readonly DEVICESubcommand GET_ECHO_SUPPRESSOR = new DEVICESubcommand(Command.DEVICE, 0x19, "GET_ECHO_SUPPRESSOR", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SET_ECHO_SUPPRESSOR = new DEVICESubcommand(Command.DEVICE, 0x1A, "SET_ECHO_SUPPRESSOR", new PacketType[] { PacketType.Write, PacketType.Reply });
        public static readonly DEVICESubcommand CHECK_DOCKED_HEADSET = new DEVICESubcommand(Command.DEVICE, 0x1C, "CHECK_DOCKED_HEADSET", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand PLAY_RINGTONE = new DEVICESubcommand(Command.DEVICE, 0x1D, "PLAY_RINGTONE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand PLAY_TARGET_RINGTONE = new DEVICESubcommand(Command.DEVICE, 0x1E, "PLAY_TARGET_RINGTONE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand PLAY_FEEDBACK_TONE = new DEVICESubcommand(Command.DEVICE, 0x1F, "PLAY_FEEDBACK_TONE", new PacketType[] { PacketType.Write });
        /// <summary>
        /// SEARCH_ENABLE lists only Write, while SEARCH_DISABLE at 0x21 lists Write and Event. The
        /// two neighbouring ids do not carry the same set of values.
        /// </summary>
        public static readonly DEVICESubcommand SEARCH_ENABLE = new DEVICESubcommand(Command.DEVICE, 0x20, "SEARCH_ENABLE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand SEARCH_DISABLE = new DEVICESubcommand(Command.DEVICE, 0x21, "SEARCH_DISABLE", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand SEARCH_RESULT = new DEVICESubcommand(Command.DEVICE, 0x22, "SEARCH_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand SEARCH_COMPLETE = new DEVICESubcommand(Command.DEVICE, 0x23, "SEARCH_COMPLETE", new PacketType[1]);
        public static readonly DEVICESubcommand CONNECT_ADDR = new DEVICESubcommand(Command.DEVICE, 0x24, "CONNECT_ADDR", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand DISCONNECT_ADDR = new DEVICESubcommand(Command.DEVICE, 0x25, "DISCONNECT_ADDR", new PacketType[] { PacketType.Write, PacketType.Event });
        /// <summary>
        /// STATUS is the first field that lists Read, Event and Reply together. The order of values
        /// within an array varies from field to field; compare EVENTS with SLEEP_MODE_TRIGGER or
        /// WLAN_SCANNING. So no canonical ordering is kept here.
        /// </summary>
        public static readonly DEVICESubcommand STATUS = new DEVICESubcommand(Command.DEVICE, 0x26, "STATUS", new PacketType[] { PacketType.Read, PacketType.Event, PacketType.Reply });
        /// <summary>
        /// Id 0x27 is skipped between STATUS (0x26) and GET_DB_RECORD (0x28).
        /// </summary>
        public static readonly DEVICESubcommand GET_DB_RECORD = new DEVICESubcommand(Command.DEVICE, 0x28, "GET_DB_RECORD", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand DB_RECORD_CHANGED = new DEVICESubcommand(Command.DEVICE, 0x29, "DB_RECORD_CHANGED", new PacketType[1]);
        public static readonly DEVICESubcommand DELETE_DB_RECORD = new DEVICESubcommand(Command.DEVICE, 0x2A, "DELETE_DB_RECORD", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand SEARCH_RESULT_NAME = new DEVICESubcommand(Command.DEVICE, 0x2B, "SEARCH_RESULT_NAME", new PacketType[1]);
        /// <summary>
        /// Ids jump here from 0x2B to 0x30, and the list later also skips 0x31, 0x33, and 0x36
        /// through 0x38.
        /// </summary>
        public static readonly DEVICESubcommand PAIR_ADDR = new DEVICESubcommand(Command.DEVICE, 0x30, "PAIR_ADDR", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand GET_DB_NAME = new DEVICESubcommand(Command.DEVICE, 0x32, "GET_DB_NAME", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand NFC_TOUCHED = new DEVICESubcommand(Command.DEVICE, 0x34, "NFC_TOUCHED", new PacketType[1]);
        public static readonly DEVICESubcommand CANCEL_PAIRING = new DEVICESubcommand(Command.DEVICE, 0x35, "CANCEL_PAIRING", new PacketType[1]);
        public static readonly DEVICESubcommand GET_SIDETONE_CAPABILITY = new DEVICESubcommand(Command.DEVICE, 0x39, "GET_SIDETONE_CAPABILITY", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand CANCEL_USER_ACCEPTANCE = new DEVICESubcommand(Command.DEVICE, 0x3A, "CANCEL_USER_ACCEPTANCE", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand SEARCH_RESULT_MEETING_ROOM = new DEVICESubcommand(Command.DEVICE, 0x3B, "SEARCH_RESULT_MEETING_ROOM", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// The GATT_ result fields take the odd ids 0x3D, 0x3F, 0x41, 0x43 and 0x45, leaving the
        /// even ids between them unused, and GATT_DATA then takes 0x46. All six hold the one-slot
        /// default array.
        /// </summary>
        public static readonly DEVICESubcommand GATT_DISCOVER_PRIMARY_RESULT = new DEVICESubcommand(Command.DEVICE, 0x3D, "GATT_DISCOVER_PRIMARY_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand GATT_DISCOVER_CHAR_RESULT = new DEVICESubcommand(Command.DEVICE, 0x3F, "GATT_DISCOVER_CHAR_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand GATT_DISCOVER_CHAR_DESC_RESULT = new DEVICESubcommand(Command.DEVICE, 0x41, "GATT_DISCOVER_CHAR_DESC_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand GATT_READ_CHAR_RESULT = new DEVICESubcommand(Command.DEVICE, 0x43, "GATT_READ_CHAR_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand GATT_WRITE_CHAR_RESULT = new DEVICESubcommand(Command.DEVICE, 0x45, "GATT_WRITE_CHAR_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand GATT_DATA = new DEVICESubcommand(Command.DEVICE, 0x46, "GATT_DATA", new PacketType[1]);
        public static readonly DEVICESubcommand PLAY_TUNE = new DEVICESubcommand(Command.DEVICE, 0x47, "PLAY_TUNE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand CHARGE_PAUSE = new DEVICESubcommand(Command.DEVICE, 0x4B, "CHARGE_PAUSE", new PacketType[1]);
        /// <summary>
        /// EVENTS and VOICE_ASSISTANT list all four PacketType values named in this file. The later
        /// four-value entries, such as RECORD_TO_MEMORY, PLAY_TONE and TEMPERATURE, hold the same
        /// set in differing orders.
        /// </summary>
        public static readonly DEVICESubcommand EVENTS = new DEVICESubcommand(Command.DEVICE, 0x4C, "EVENTS", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand VOICE_ASSISTANT = new DEVICESubcommand(Command.DEVICE, 0x4D, "VOICE_ASSISTANT", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        /// <summary>
        /// AUDIO_STREAM_START and AUDIO_STREAM_STOP take the consecutive ids 0x4E and 0x4F, and
        /// each lists Write alone.
        /// </summary>
        public static readonly DEVICESubcommand AUDIO_STREAM_START = new DEVICESubcommand(Command.DEVICE, 0x4E, "AUDIO_STREAM_START", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand AUDIO_STREAM_STOP = new DEVICESubcommand(Command.DEVICE, 0x4F, "AUDIO_STREAM_STOP", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand SC_MODE = new DEVICESubcommand(Command.DEVICE, 0x50, "SC_MODE", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        /// <summary>
        /// Ids 0x51 to 0x55 have no field between SC_MODE (0x50) and RECORD_TO_MEMORY (0x56).
        /// </summary>
        public static readonly DEVICESubcommand RECORD_TO_MEMORY = new DEVICESubcommand(Command.DEVICE, 0x56, "RECORD_TO_MEMORY", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        public static readonly DEVICESubcommand PLAY_TONE = new DEVICESubcommand(Command.DEVICE, 0x57, "PLAY_TONE", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        /// <summary>
        /// CANCEL_PLAY_TONE and CANCEL_SEALING_TEST both list Event and Write, with neither Read
        /// nor Reply.
        /// </summary>
        public static readonly DEVICESubcommand CANCEL_PLAY_TONE = new DEVICESubcommand(Command.DEVICE, 0x58, "CANCEL_PLAY_TONE", new PacketType[] { PacketType.Event, PacketType.Write });
        public static readonly DEVICESubcommand PLAY_TONE_MODE = new DEVICESubcommand(Command.DEVICE, 0x59, "PLAY_TONE_MODE", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        public static readonly DEVICESubcommand SYMMETRIC_COMMAND = new DEVICESubcommand(Command.DEVICE, 0x5A, "SYMMETRIC_COMMAND", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        public static readonly DEVICESubcommand SYMMETRIC_INIT_CONFIGURATION = new DEVICESubcommand(Command.DEVICE, 0x5B, "SYMMETRIC_INIT_CONFIGURATION", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        /// <summary>
        /// Ids 0x5C and 0x5D are unused between SYMMETRIC_INIT_CONFIGURATION (0x5B) and
        /// NETWORK_IP4_PARAMETERS (0x5E).
        /// </summary>
        public static readonly DEVICESubcommand NETWORK_IP4_PARAMETERS = new DEVICESubcommand(Command.DEVICE, 0x5E, "NETWORK_IP4_PARAMETERS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand PERFORM_SEALING_TEST = new DEVICESubcommand(Command.DEVICE, 0x5F, "PERFORM_SEALING_TEST", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        public static readonly DEVICESubcommand CANCEL_SEALING_TEST = new DEVICESubcommand(Command.DEVICE, 0x60, "CANCEL_SEALING_TEST", new PacketType[] { PacketType.Event, PacketType.Write });
        /// <summary>
        /// Id 0x61 is unused, so SEALING_TEST_RESULT at 0x62 follows CANCEL_SEALING_TEST at 0x60
        /// directly in this list.
        /// </summary>
        public static readonly DEVICESubcommand SEALING_TEST_RESULT = new DEVICESubcommand(Command.DEVICE, 0x62, "SEALING_TEST_RESULT", new PacketType[1]);
        public static readonly DEVICESubcommand TEMPERATURE = new DEVICESubcommand(Command.DEVICE, 0x63, "TEMPERATURE", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        public static readonly DEVICESubcommand FREE_SPACE = new DEVICESubcommand(Command.DEVICE, 0x64, "FREE_SPACE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand WLAN_SCANNING = new DEVICESubcommand(Command.DEVICE, 0x65, "WLAN_SCANNING", new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply, PacketType.Event });
        public static readonly DEVICESubcommand CERTIFICATE_MAKE_REQUEST = new DEVICESubcommand(Command.DEVICE, 0x66, "CERTIFICATE_MAKE_REQUEST", new PacketType[] { PacketType.Write });
        /// <summary>
        /// PAIR_SECURE holds the one-slot default array, while the next id, PAIR_SECURE_KEY at
        /// 0x68, lists Read, Reply and Write.
        /// </summary>
        public static readonly DEVICESubcommand PAIR_SECURE = new DEVICESubcommand(Command.DEVICE, 0x67, "PAIR_SECURE", new PacketType[1]);
        public static readonly DEVICESubcommand PAIR_SECURE_KEY = new DEVICESubcommand(Command.DEVICE, 0x68, "PAIR_SECURE_KEY", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DEVICESubcommand GET_FUOTA_MODE_PERMISSION = new DEVICESubcommand(Command.DEVICE, 0x69, "GET_FUOTA_MODE_PERMISSION", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand END_FUOTA_MODE = new DEVICESubcommand(Command.DEVICE, 0x6A, "END_FUOTA_MODE", new PacketType[] { PacketType.Write });
        /// <summary>
        /// DISCONNECTED and CLEAR_PAIRING, like the other one-slot entries, each carry only
        /// PacketType's value 0.
        /// </summary>
        public static readonly DEVICESubcommand DISCONNECTED = new DEVICESubcommand(Command.DEVICE, 0x6B, "DISCONNECTED", new PacketType[1]);
        public static readonly DEVICESubcommand CLEAR_PAIRING = new DEVICESubcommand(Command.DEVICE, 0x6C, "CLEAR_PAIRING", new PacketType[1]);
        /// <summary>
        /// START_PLAY_RINGTONE, STOP_PLAY_RINGTONE and START_PLAY_RINGTONE_ORIENTATION take the
        /// consecutive ids 0x6D to 0x6F and each list Write only. They are separate instances from
        /// PLAY_RINGTONE at 0x1D.
        /// </summary>
        public static readonly DEVICESubcommand START_PLAY_RINGTONE = new DEVICESubcommand(Command.DEVICE, 0x6D, "START_PLAY_RINGTONE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand STOP_PLAY_RINGTONE = new DEVICESubcommand(Command.DEVICE, 0x6E, "STOP_PLAY_RINGTONE", new PacketType[] { PacketType.Write });
        public static readonly DEVICESubcommand START_PLAY_RINGTONE_ORIENTATION = new DEVICESubcommand(Command.DEVICE, 0x6F, "START_PLAY_RINGTONE_ORIENTATION", new PacketType[] { PacketType.Write });
        /// <summary>
        /// PRODUCT_VARIANT and USB_ENUMERATION_CONTROL both list Write, Read and Reply, with no
        /// Event.
        /// </summary>
        public static readonly DEVICESubcommand PRODUCT_VARIANT = new DEVICESubcommand(Command.DEVICE, 0x70, "PRODUCT_VARIANT", new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand SLEEP_MODE_TRIGGER = new DEVICESubcommand(Command.DEVICE, 0x71, "SLEEP_MODE_TRIGGER", new PacketType[] { PacketType.Read, PacketType.Event, PacketType.Reply, PacketType.Write });
        public static readonly DEVICESubcommand WLAN_CONNECTION_INFO = new DEVICESubcommand(Command.DEVICE, 0x72, "WLAN_CONNECTION_INFO", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DEVICESubcommand USB_ENUMERATION_CONTROL = new DEVICESubcommand(Command.DEVICE, 0x73, "USB_ENUMERATION_CONTROL", new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        /// <summary>
        /// SECURITY_UNLOCK_KEY holds the highest id, 0x77, after a gap over 0x74 to 0x76. Nothing
        /// in this class checks ids for duplicates, so a new field must take an id not already used
        /// above.
        /// </summary>
        public static readonly DEVICESubcommand SECURITY_UNLOCK_KEY = new DEVICESubcommand(Command.DEVICE, 0x77, "SECURITY_UNLOCK_KEY", new PacketType[] { PacketType.Write });
    }
}
