/*
 * Defines fixed sets of subcommand objects for two command groups, Command.HWTEST and Command.EHS.
 * Each object pairs its Command value with a numeric id, a name string and the PacketType values
 * it lists as supported. Every class keeps its constructor private and passes all four arguments
 * unchanged to the Subcommand base, so code outside a class cannot add instances. In
 * HWTESTSubcommand and EHSSubcommand the public static readonly fields are the only instances.
 * They are built once, in the order written, when each class is first initialized, and every
 * caller shares the same objects. Ids restart at 0x00 in each group, so an id identifies an entry
 * only together with its Command.
 */
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.LanvaRen
{
    public class NOOPSubcommand : Subcommand
    {
        /// <summary>
        /// Private, so instances can only be created from inside this class. All four arguments go
        /// straight to the Subcommand base constructor.
        /// </summary>
        private NOOPSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }
    }

    /// <summary>
    /// Subcommands sent under Command.HWTEST, 63 fields in all. Ids rise in steps of one from 0x00
    /// to 64, and 22 and 23 are not assigned. The first eleven ids are written in hex and the rest
    /// in decimal, so 0x0A (10) is followed directly by 11.
    /// </summary>
    public class HWTESTSubcommand : Subcommand
    {
        #region Constructors

        /// <summary>
        /// Private, so the set below stays fixed. Every HWTESTSubcommand comes from one of these
        /// field initializers, and each passes Command.HWTEST as the command.
        /// </summary>
        private HWTESTSubcommand(
            Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        #endregion Constructors

        #region Static instances

        /// <summary>
        /// Lowest id of the group. Like most entries here it lists Read and Reply but neither Write
        /// nor Event.
        /// </summary>
        public static readonly HWTESTSubcommand GET_PORT_DIR = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x00,                         // id
            "GET_PORT_DIR",               // name
            new PacketType[]{
                PacketType.Read,
                PacketType.Reply});       //supportedAttributes

        /// <summary>
        /// Id 0x01, with the Read-and-Reply list used by most HWTEST entries. Each field allocates
        /// its own array with new, so no two fields share one array object.
        /// </summary>
        public static readonly HWTESTSubcommand GET_PORT_STATUS = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x01,                         // id
            "GET_PORT_STATUS",            // name
            new PacketType[]{
                PacketType.Read, 
                PacketType.Reply});       //supportedAttributes

        /// <summary>
        /// The list holds only Read and Reply. The SET_ prefix in the name does not add Write, so
        /// the supported types here match GET_PORT_STATUS above.
        /// </summary>
        public static readonly HWTESTSubcommand SET_PORT_STATUS = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x02,                         // id
            "SET_PORT_STATUS",            // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 0x03, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand IIC_TEST = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x03,                         // id
            "IIC_TEST",                   // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 0x04. Here, as for every field in this file, the name string is spelled exactly like
        /// the field name.
        /// </summary>
        public static readonly HWTESTSubcommand GET_ADC_VALUE = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x04,                         // id
            "GET_ADC_VALUE",              // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 0x05, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand SET_AUDIO_LOOP = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x05,                         // id
            "SET_AUDIO_LOOP",             // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// GET_PS_KEY at 0x06 lists Read and Reply, while SET_PS_KEY at 0x07 lists only Write. The
        /// other PS_KEY entries further down use ids 16, 31, 32 and 46, each with its own list.
        /// </summary>
        public static readonly HWTESTSubcommand GET_PS_KEY = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x06,                         // id
            "GET_PS_KEY",                 // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// One of five HWTEST entries whose list has Write as its only member. The others are
        /// KEY_EVENT, MIC_FILTER_CMD, ON_EAR_DETECTION_CALIB_EXECUTE and
        /// FORCE_SENSOR_SET_LOAD_DATA, and none of the five lists Read or Reply.
        /// </summary>
        public static readonly HWTESTSubcommand SET_PS_KEY = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x07,                         // id
            "SET_PS_KEY",                 // name
            new PacketType[] { PacketType.Write });       //supportedAttributes

        /// <summary>
        /// First entry with three supported types, in the order Read, Write, Reply. Later
        /// three-type lists hold the same members in other orders, for example RF_TEST_MODE, which
        /// starts with Write.
        /// </summary>
        public static readonly HWTESTSubcommand TEST_MODE = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x08,                         // id
            "TEST_MODE",                  // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Write,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 0x09, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand RS232_TEST = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x09,                         // id
            "RS232_TEST",                 // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 0x0A, which is 10 in decimal. From the next field on, ids are written in decimal, so
        /// the sequence continues at 11 with no gap.
        /// </summary>
        public static readonly HWTESTSubcommand SET_FIXED_BT_ADDRESS = new HWTESTSubcommand(
            Command.HWTEST,               // command
            0x0A,                         // id
            "SET_FIXED_BT_ADDRESS",       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });       //supportedAttributes

        /// <summary>
        /// Id 11, the first written in decimal. From here on the fields drop the trailing argument
        /// comments but still pass the same four arguments in the same order: command, id, name,
        /// supported types.
        /// </summary>
        public static readonly HWTESTSubcommand GET_FIXED_BT_ADDRESS = new HWTESTSubcommand(
            Command.HWTEST,
            11,
            "GET_FIXED_BT_ADDRESS",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply });
        /// <summary>
        /// Id 12. It lists Read and Reply with no Write despite the SET_ prefix, like
        /// SET_FIXED_BT_ADDRESS at 0x0A.
        /// </summary>
        public static readonly HWTESTSubcommand SET_FIXED_PIN_CODE = new HWTESTSubcommand(
            Command.HWTEST,
            12,
            "SET_FIXED_PIN_CODE",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply } );
        /// <summary>
        /// Id 13, the GET_ partner of SET_FIXED_PIN_CODE. Both list the same two types.
        /// </summary>
        public static readonly HWTESTSubcommand GET_FIXED_PIN_CODE = new HWTESTSubcommand(
            Command.HWTEST,
            13,
            "GET_FIXED_PIN_CODE",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply } );
        /// <summary>
        /// Id 14, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand SET_GN_PROPRIETARY_WBS = new HWTESTSubcommand(
            Command.HWTEST,
            14,
            "SET_GN_PROPRIETARY_WBS",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply } );
        /// <summary>
        /// Id 15, the same two types written on one line.
        /// </summary>
        public static readonly HWTESTSubcommand SET_USB_MODE = new HWTESTSubcommand(
            Command.HWTEST,
            15,
            "SET_USB_MODE",
            new PacketType[] {
                PacketType.Read, PacketType.Reply } );

        /// <summary>
        /// Id 16, a second PS_KEY entry after GET_PS_KEY at 0x06, also limited to Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand GET_PS_KEY_PART = new HWTESTSubcommand(
            Command.HWTEST,
            16,
            "GET_PS_KEY_PART",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply } );

        /// <summary>
        /// Ids 17 and 18 pair RAW_READ with RAW_WRITE. Both list Read and Reply, so the id and
        /// name, not the supported types, tell them apart.
        /// </summary>
        public static readonly HWTESTSubcommand RAW_READ = new HWTESTSubcommand(
            Command.HWTEST,
            17,
            "RAW_READ",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 18. It has the same list as RAW_READ even though the name says write.
        /// </summary>
        public static readonly HWTESTSubcommand RAW_WRITE = new HWTESTSubcommand(
            Command.HWTEST,
            18,
            "RAW_WRITE",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 19, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand SIMULATE_TOUCH = new HWTESTSubcommand(
            Command.HWTEST,
            19,
            "SIMULATE_TOUCH",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 20, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand BUTTON_TEST = new HWTESTSubcommand(
            Command.HWTEST,
            20,
            "BUTTON_TEST",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 21, the SET_ partner of GET_PORT_DIR at 0x00, with the same Read-and-Reply list.
        /// After this field the ids jump to 24, so 22 and 23 are not assigned in this class.
        /// </summary>
        public static readonly HWTESTSubcommand SET_PORT_DIR = new HWTESTSubcommand(
            Command.HWTEST,
            21,
            "SET_PORT_DIR",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 24. Because 22 and 23 are skipped, ids here are not a dense index from zero, and a
        /// field's position in the list does not equal its id. For example, this is the 23rd field
        /// but has id 24.
        /// </summary>
        public static readonly HWTESTSubcommand TOUCH_BUTTON_TEST = new HWTESTSubcommand(
            Command.HWTEST,
            24,
            "TOUCH_BUTTON_TEST",
            new PacketType[] { PacketType.Read, PacketType.Reply } );
        /// <summary>
        /// Id 25, Write only, like SET_PS_KEY.
        /// </summary>
        public static readonly HWTESTSubcommand KEY_EVENT = new HWTESTSubcommand(
            Command.HWTEST,
            25,
            "KEY_EVENT",
            new PacketType[] { PacketType.Write } );
        /// <summary>
        /// Id 26 lists Read, Reply and Write. These are the same members as TEST_MODE, but in a
        /// different order inside the array.
        /// </summary>
        public static readonly HWTESTSubcommand SERIAL_NUMBER = new HWTESTSubcommand(
            Command.HWTEST,
            26,
            "SERIAL_NUMBER",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write } );
        /// <summary>
        /// Id 27, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand START_WITH_USB = new HWTESTSubcommand(
            Command.HWTEST,
            27,
            "START_WITH_USB",
            new PacketType[] { PacketType.Read, PacketType.Reply } );

        /// <summary>
        /// Id 28, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand AUX_TEST = new HWTESTSubcommand(
            Command.HWTEST,
            28,
            "AUX_TEST",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 29, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand DISABLE_HS_COMPAT_CHECK = new HWTESTSubcommand(
            Command.HWTEST,
            29,
            "DISABLE_HS_COMPAT_CHECK",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 30, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand DP2_PULL_UP_TEST = new HWTESTSubcommand(
            Command.HWTEST,
            30,
            "DP2_PULL_UP_TEST",
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Ids 31 and 32 form the GET_/SET_ pair for PS_KEY_FULL. Both list only Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand GET_PS_KEY_FULL = new HWTESTSubcommand(
            Command.HWTEST,
            31,
            "GET_PS_KEY_FULL",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 32. Its list matches GET_PS_KEY_FULL exactly, with no Write.
        /// </summary>
        public static readonly HWTESTSubcommand SET_PS_KEY_FULL = new HWTESTSubcommand(
            Command.HWTEST,
            32,
            "SET_PS_KEY_FULL",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 33, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand LOADER_EXEC = new HWTESTSubcommand(
            Command.HWTEST,
            33,
            "LOADER_EXEC",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 34 lists Read, Reply and Write, the same three members in the same order as
        /// SERIAL_NUMBER.
        /// </summary>
        public static readonly HWTESTSubcommand HARDWARE_VERSION = new HWTESTSubcommand(
            Command.HWTEST,
            34,
            "HARDWARE_VERSION",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write
            } );
        /// <summary>
        /// Id 35 lists Write, Read and Reply, starting with Write. MI_DIRECTION,
        /// SET_CODEC_CLOCKRATE, MI_DISABLE, BAT_CHARGE_LIMIT_PARAMS and PRODUCTION_TEST_STATES use
        /// the same order.
        /// </summary>
        public static readonly HWTESTSubcommand RF_TEST_MODE = new HWTESTSubcommand(
            Command.HWTEST,
            35,
            "RF_TEST_MODE",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 36, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand GET_NFC_CHIP_ID = new HWTESTSubcommand(
            Command.HWTEST,
            36,
            "GET_NFC_CHIP_ID",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 37, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand TOUCH_STATUS = new HWTESTSubcommand(
            Command.HWTEST,
            37,
            "TOUCH_STATUS",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 38, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand PLC_ENABLE = new HWTESTSubcommand(
            Command.HWTEST,
            38,
            "PLC_ENABLE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 39, with Write, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand MI_DIRECTION = new HWTESTSubcommand(
            Command.HWTEST,
            39,
            "MI_DIRECTION",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 40, Write only.
        /// </summary>
        public static readonly HWTESTSubcommand MIC_FILTER_CMD = new HWTESTSubcommand(
            Command.HWTEST,
            40,
            "MIC_FILTER_CMD",
            new PacketType[]
            {
                PacketType.Write
            } );
        /// <summary>
        /// Id 41, with Write, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand SET_CODEC_CLOCKRATE = new HWTESTSubcommand(
            Command.HWTEST,
            41,
            "SET_CODEC_CLOCKRATE",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 42, with Write, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand MI_DISABLE = new HWTESTSubcommand(
            Command.HWTEST,
            42,
            "MI_DISABLE",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 43. new PacketType[1] creates a one-element array, not an empty list. Its single
        /// member is PacketType's default value, which is the enum value equal to zero. HOOK_ON,
        /// HOOK_OFF and BRIDGE_AUDIO in EHSSubcommand are built the same way.
        /// </summary>
        public static readonly HWTESTSubcommand RESET = new HWTESTSubcommand(
            Command.HWTEST,
            43,
            "RESET",
            new PacketType[1] );

        /// <summary>
        /// Id 44, with Write, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand BAT_CHARGE_LIMIT_PARAMS = new HWTESTSubcommand(
            Command.HWTEST,
            44,
            "BAT_CHARGE_LIMIT_PARAMS",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 45, with Write, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand PRODUCTION_TEST_STATES = new HWTESTSubcommand(
            Command.HWTEST,
            45,
            "PRODUCTION_TEST_STATES",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 46 lists Read, Write and Reply, in TEST_MODE's order. It is the only PS_KEY entry
        /// whose list holds both Read and Write.
        /// </summary>
        public static readonly HWTESTSubcommand PS_KEY_EX = new HWTESTSubcommand(
            Command.HWTEST,
            46,
            "PS_KEY_EX",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Write,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 47, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand PRODUCTION_INFO = new HWTESTSubcommand(
            Command.HWTEST,
            47,
            "PRODUCTION_INFO",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 48, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand MI5_DEBUG_DATA = new HWTESTSubcommand(
            Command.HWTEST,
            48,
            "MI5_DEBUG_DATA",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 49 has four supported types, adding Event to Write, Read and Reply. Event appears in
        /// only three lists in this file, this one, PS_DEFRAGMENT and OPER_FILE, and in none of the
        /// EHS lists.
        /// </summary>
        public static readonly HWTESTSubcommand MI5_DEBUG_BER = new HWTESTSubcommand(
            Command.HWTEST,
            49,
            "MI5_DEBUG_BER",
            new PacketType[]
            {
                PacketType.Write,
                PacketType.Read,
                PacketType.Reply,
                PacketType.Event
            } );
        /// <summary>
        /// Id 50 lists Event first, then Read and Reply, with no Write.
        /// </summary>
        public static readonly HWTESTSubcommand PS_DEFRAGMENT = new HWTESTSubcommand(
            Command.HWTEST,
            50,
            "PS_DEFRAGMENT",
            new PacketType[]
            {
                PacketType.Event,
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 51, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand FLASHCHIP_INFO = new HWTESTSubcommand(
            Command.HWTEST,
            51,
            "FLASHCHIP_INFO",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 52, Write only. The two ON_EAR_DETECTION entries that follow both include Read and
        /// Reply.
        /// </summary>
        public static readonly HWTESTSubcommand ON_EAR_DETECTION_CALIB_EXECUTE = new HWTESTSubcommand(
            Command.HWTEST,
            52,
            "ON_EAR_DETECTION_CALIB_EXECUTE",
            new PacketType[]
            {
                PacketType.Write
            } );
        /// <summary>
        /// Id 53, with Read, Reply and Write.
        /// </summary>
        public static readonly HWTESTSubcommand ON_EAR_DETECTION_CALIB_VALUES = new HWTESTSubcommand(
            Command.HWTEST,
            53,
            "ON_EAR_DETECTION_CALIB_VALUES",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write
            } );
        /// <summary>
        /// Id 54, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand ON_EAR_DETECTION_DELTA_VALUE = new HWTESTSubcommand(
            Command.HWTEST,
            54,
            "ON_EAR_DETECTION_DELTA_VALUE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );
        /// <summary>
        /// Id 55, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand IR_AND_MOTION_SENSOR_VALUES = new HWTESTSubcommand(
            Command.HWTEST,
            55,
            "IR_AND_MOTION_SENSOR_VALUES",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Ids 56 and 57 both list Read, Reply and Write, in that order.
        /// </summary>
        public static readonly HWTESTSubcommand IR_SETUP_REGISTER_VALUES = new HWTESTSubcommand(
            Command.HWTEST,
            56,
            "IR_SETUP_REGISTER_VALUES",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write
            } );

        /// <summary>
        /// Id 57, with the same three types as the field above.
        /// </summary>
        public static readonly HWTESTSubcommand IR_SENSOR_CALIBRATION_VALUES = new HWTESTSubcommand(
            Command.HWTEST,
            57,
            "IR_SENSOR_CALIBRATION_VALUES",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write
            } );

        /// <summary>
        /// Id 58 lists Read, Reply, Write and Event, in that order. MI5_DEBUG_BER holds the same
        /// four members in a different order.
        /// </summary>
        public static readonly HWTESTSubcommand OPER_FILE = new HWTESTSubcommand(
            Command.HWTEST,
            58,
            "OPER_FILE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write,
                PacketType.Event
            } );

        /// <summary>
        /// Ids 59 through 64 make up the FORCE_SENSOR_ run. It mixes Read-and-Reply,
        /// Read-Reply-Write and Write-only lists.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_GET_VERSION = new HWTESTSubcommand(
            Command.HWTEST,
            59,
            "FORCE_SENSOR_GET_VERSION",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 60, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_GET_ADC = new HWTESTSubcommand(
            Command.HWTEST,
            60,
            "FORCE_SENSOR_GET_ADC",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 61, with Read, Reply and Write.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_CALIBRATION_MODE = new HWTESTSubcommand(
            Command.HWTEST,
            61,
            "FORCE_SENSOR_CALIBRATION_MODE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply,
                PacketType.Write
            } );

        /// <summary>
        /// Id 62, Write only.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_SET_LOAD_DATA = new HWTESTSubcommand(
            Command.HWTEST,
            62,
            "FORCE_SENSOR_SET_LOAD_DATA",
            new PacketType[]
            {
                PacketType.Write
            } );

        /// <summary>
        /// Id 63, Read and Reply.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_GET_SLOPE = new HWTESTSubcommand(
            Command.HWTEST,
            63,
            "FORCE_SENSOR_GET_SLOPE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        /// <summary>
        /// Id 64, the highest in this class. Below it, 22 and 23 remain the only unassigned values.
        /// </summary>
        public static readonly HWTESTSubcommand FORCE_SENSOR_VERIFY_FORCE = new HWTESTSubcommand(
            Command.HWTEST,
            64,
            "FORCE_SENSOR_VERIFY_FORCE",
            new PacketType[]
            {
                PacketType.Read,
                PacketType.Reply
            } );

        #endregion Static instances
    }

    /// <summary>
    /// Subcommands sent under Command.EHS. Ids run without a gap from 0x00 to 0x29 (41), giving 42
    /// fields, and every field here keeps the hex form and the trailing argument comments.
    /// </summary>
    public class EHSSubcommand : Subcommand
    {
        #region Constructors

        /// <summary>
        /// Private, as in HWTESTSubcommand, so only the field initializers below create instances,
        /// and each of them passes Command.EHS.
        /// </summary>
        private EHSSubcommand(
            Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        #endregion Constructors

        #region Static instances
        /// <summary>
        /// Id 0x00, the same number as HWTESTSubcommand.GET_PORT_DIR; only the Command value
        /// separates the two. Its supported list is new PacketType[1], a single default-valued
        /// element, as with HOOK_OFF and BRIDGE_AUDIO.
        /// </summary>
        public static readonly EHSSubcommand HOOK_ON = new EHSSubcommand(
           Command.EHS,                      // command
           0x00,                             // id
           "HOOK_ON",                        // name
           new PacketType[1]);                //supportedAttributes

        /// <summary>
        /// Id 0x01, built with the same one-element default list as HOOK_ON.
        /// </summary>
        public static readonly EHSSubcommand HOOK_OFF = new EHSSubcommand(
            Command.EHS,                     // command
            0x01,                            // id
            "HOOK_OFF",                      // name
            new PacketType[1]);               //supportedAttributes

        /// <summary>
        /// Id 0x02. From here up to UNBLOCK_END_CALL, every entry lists exactly Read and Reply, in
        /// that order.
        /// </summary>
        public static readonly EHSSubcommand RING = new EHSSubcommand(
            Command.EHS,                     // command
            0x02,                            // id
            "RING",                          // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});          //supportedAttributes

        /// <summary>
        /// Id 0x03. SET_CONFIG and GET_CONFIG at 0x04 carry identical lists, so only the id and
        /// name separate them.
        /// </summary>
        public static readonly EHSSubcommand SET_CONFIG = new EHSSubcommand(
            Command.EHS,                     // command
            0x03,                            // id
            "SET_CONFIG",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand GET_CONFIG = new EHSSubcommand(
            Command.EHS,                     // command
            0x04,                            // id
            "GET_CONFIG",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x05, Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand FLASH = new EHSSubcommand(
            Command.EHS,                     // command
            0x05,                            // id
            "FLASH",                         // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x06, Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand REJECT_CALL = new EHSSubcommand(
            Command.EHS,                     // command
            0x06,                            // id
            "REJECT_CALL",                   // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x07. Here the argument lines are indented one space less than in neighbouring
        /// fields, with no effect on the values.
        /// </summary>
        public static readonly EHSSubcommand AUDIO_TRANSFER = new EHSSubcommand(
           Command.EHS,                      // command
           0x07,                             // id
           "AUDIO_TRANSFER",                 // name
           new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x08, Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand REDIAL = new EHSSubcommand(
            Command.EHS,                     // command
            0x08,                            // id
            "REDIAL",                        // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x09, the last single-digit hex id before 0x0A.
        /// </summary>
        public static readonly EHSSubcommand END_ACTIVE_ACCEPT_OTHER = new EHSSubcommand(
            Command.EHS,                     // command
            0x09,                            // id
            "END_ACTIVE_ACCEPT_OTHER",       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x0A (10). HEADSET_MUTED and MUTED at 0x0F are separate entries with different ids
        /// and the same list.
        /// </summary>
        public static readonly EHSSubcommand HEADSET_MUTED = new EHSSubcommand(
            Command.EHS,                     // command
            0x0A,                            // id
            "HEADSET_MUTED",                // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x0B (11), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand AUDIO_ROUTED = new EHSSubcommand(
            Command.EHS,                     // command
            0x0B,                            // id
            "AUDIO_ROUTED",                  // name
            new PacketType[] { 
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x0C (12), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand BUSY = new EHSSubcommand(
            Command.EHS,                     // command
            0x0C,                            // id
            "BUSY",                          // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x0D (13), next to AUDIOSTATUS at 0x0E (14), both with Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand CALLSTATUS = new EHSSubcommand(
            Command.EHS,                     // command
            0x0D,                            // id
            "CALLSTATUS",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand AUDIOSTATUS = new EHSSubcommand(
           Command.EHS,                      // command
           0x0E,                             // id
           "AUDIOSTATUS",                    // name
           new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x0F (15), the largest id that fits in one hex digit.
        /// </summary>
        public static readonly EHSSubcommand MUTED = new EHSSubcommand(
            Command.EHS,                     // command
            0x0F,                            // id
            "MUTED",                         // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x10, which is 16 in decimal.
        /// </summary>
        public static readonly EHSSubcommand CALLER_ID = new EHSSubcommand(
            Command.EHS,                     // command
            0x10,                            // id
            "CALLER_ID",                     // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// PLUGGED at 0x11 and UNPLUGGED at 0x12 have consecutive ids and the same Read-and-Reply
        /// list.
        /// </summary>
        public static readonly EHSSubcommand PLUGGED = new EHSSubcommand(
            Command.EHS,                     // command
            0x11,                            // id
            "PLUGGED",                       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand UNPLUGGED = new EHSSubcommand(
            Command.EHS,                     // command
            0x12,                            // id
            "UNPLUGGED",                     // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x13 (19), a separate entry from RING at 0x02 even though the names are alike.
        /// </summary>
        public static readonly EHSSubcommand RING1 = new EHSSubcommand(
           Command.EHS,                      // command
           0x13,                             // id
           "RING1",                          // name
           new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// CHANGE_FOCUS at 0x14 and SET_FOCUS at 0x15 are distinct entries with identical lists.
        /// </summary>
        public static readonly EHSSubcommand CHANGE_FOCUS = new EHSSubcommand(
            Command.EHS,                     // command
            0x14,                            // id
            "CHANGE_FOCUS",                  // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand SET_FOCUS = new EHSSubcommand(
            Command.EHS,                     // command
            0x15,                            // id
            "SET_FOCUS",                     // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x16 (22), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand SET_AVAILABLE_EHOOKS = new EHSSubcommand(
            Command.EHS,                     // command
            0x16,                            // id
            "SET_AVAILABLE_EHOOKS",          // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// START at 0x17 and NOSTART at 0x18 are adjacent ids with the same list.
        /// </summary>
        public static readonly EHSSubcommand START = new EHSSubcommand(
            Command.EHS,                     // command
            0x17,                            // id
            "START",                         // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand NOSTART = new EHSSubcommand(
            Command.EHS,                     // command
            0x18,                            // id
            "NOSTART",                       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// VOLUME_SET at 0x19 and SET_VOLUME at 0x1A are two distinct entries with adjacent ids.
        /// Their name strings differ only in word order, so the exact string and the id are what
        /// separate them.
        /// </summary>
        public static readonly EHSSubcommand VOLUME_SET = new EHSSubcommand(
            Command.EHS,                     // command
            0x19,                            // id
            "VOLUME_SET",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand SET_VOLUME = new EHSSubcommand(
            Command.EHS,                     // command
            0x1A,                            // id
            "SET_VOLUME",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// PREPARE_SUSPEND at 0x1B comes directly before SUSPEND at 0x1C.
        /// </summary>
        public static readonly EHSSubcommand PREPARE_SUSPEND = new EHSSubcommand(
            Command.EHS,                     // command
            0x1B,                            // id
            "PREPARE_SUSPEND",               // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand SUSPEND = new EHSSubcommand(
            Command.EHS,                     // command
            0x1C,                            // id
            "SUSPEND",                       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// CONNECT at 0x1D and DISCONNECT at 0x1E are consecutive ids with matching lists.
        /// </summary>
        public static readonly EHSSubcommand CONNECT = new EHSSubcommand(
            Command.EHS,                     // command
            0x1D,                            // id
            "CONNECT",                       // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand DISCONNECT = new EHSSubcommand(
            Command.EHS,                     // command
            0x1E,                            // id
            "DISCONNECT",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x1F (31), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand CALL_LIST = new EHSSubcommand(
            Command.EHS,                     // command
            0x1F,                            // id
            "CALL_LIST",                     // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x20 (32), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand DIAL_NUMBER = new EHSSubcommand(
            Command.EHS,                     // command
            0x20,                            // id
            "DIAL_NUMBER",                   // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x21 (33), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand SPEED_DIAL = new EHSSubcommand(
            Command.EHS,                     // command
            0x21,                            // id
            "SPEED_DIAL",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x22 (34), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand PARK = new EHSSubcommand(
            Command.EHS,                     // command
            0x22,                            // id
            "PARK",                          // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x23 (35), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand SEND_DIGIT = new EHSSubcommand(
            Command.EHS,                     // command
            0x23,                            // id
            "SEND_DIGIT",                    // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x24 (36), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand A2DP_STATUS = new EHSSubcommand(
            Command.EHS,                     // command
            0x24,                            // id
            "A2DP_STATUS",                   // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// VOL_UP at 0x25 and VOL_DOWN at 0x26 are entries of their own, apart from VOLUME_SET and
        /// SET_VOLUME.
        /// </summary>
        public static readonly EHSSubcommand VOL_UP = new EHSSubcommand(
            Command.EHS,                     // command
            0x25,                            // id
            "VOL_UP",                        // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        public static readonly EHSSubcommand VOL_DOWN = new EHSSubcommand(
            Command.EHS,                     // command
            0x26,                            // id
            "VOL_DOWN",                      // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x27 (39), Read and Reply.
        /// </summary>
        public static readonly EHSSubcommand REFRESH_CALL_AND_PLUG_STATUS = new EHSSubcommand(
            Command.EHS,                     // command
            0x27,                            // id
            "REFRESH_CALL_AND_PLUG_STATUS",  // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x28 (40), the last EHS entry with the Read-and-Reply list.
        /// </summary>
        public static readonly EHSSubcommand UNBLOCK_END_CALL = new EHSSubcommand(
            Command.EHS,                     // command
            0x28,                            // id
            "UNBLOCK_END_CALL",              // name
            new PacketType[] {
                PacketType.Read,
                PacketType.Reply});           //supportedAttributes

        /// <summary>
        /// Id 0x29 (41), the highest in this class. Like HOOK_ON and HOOK_OFF, its list is a
        /// one-element array holding PacketType's default value.
        /// </summary>
        public static readonly EHSSubcommand BRIDGE_AUDIO = new EHSSubcommand(
            Command.EHS,                     // command
            0x29,                            // id
            "BRIDGE_AUDIO",                  // name
            new PacketType[1]);               //supportedAttributes

        #endregion Static instances
    }
}
