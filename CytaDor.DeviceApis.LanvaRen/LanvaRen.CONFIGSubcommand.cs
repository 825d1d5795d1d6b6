/*
 * Builds a fixed table of subcommands for the CONFIG command, one public static readonly
 * CONFIGSubcommand field per subcommand. Every entry goes through the private constructor and
 * passes the same four things to the Subcommand base: Command.CONFIG, a numeric ID, the field's
 * own name from nameof, and an array of the packet types listed for that ID. The runtime creates
 * the fields once, in textual order, the first time the class is touched, and other code uses the
 * field references rather than building new values. The IDs rise from 0x00 to 0xFF with gaps. Most
 * entries share the Read, Reply and Write set, and entries that differ are noted where they
 * appear.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// This subcommand class contains all the current/existing CONFIG subcommand IDs
	/// </summary>
	public class CONFIGSubcommand : Subcommand
	{
		/// <summary>
		/// Private, so the static fields below are the only CONFIGSubcommand values that can exist,
		/// and adding a subcommand means adding a field to this class. The constructor has no body
		/// and checks nothing, so a repeated ID, a stray command or an empty packet-type array is
		/// passed to the Subcommand base exactly as given. Every field passes Command.CONFIG, which
		/// keeps the table tied to that one command.
		/// </summary>
		private CONFIGSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
		{
		}

		/// <summary>
		/// ID 0x00 starts the table. The name argument comes from nameof(AUDIO_TYPE), a
		/// compile-time string equal to the field name, so renaming the field changes the name
		/// handed to the base. Read, Reply and Write is the packet set that most entries below
		/// repeat. Each entry builds its own new array, so no two fields share one array object.
		/// </summary>
		public static readonly CONFIGSubcommand AUDIO_TYPE = new CONFIGSubcommand(Command.CONFIG, 0x00, nameof(AUDIO_TYPE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// Every initializer uses only Command.CONFIG, PacketType members, nameof and literals, and
		/// none reads another field of this class. Moving lines around therefore changes no value,
		/// even though static readonly fields are set in textual order. The IDs still climb one by
		/// one here, so 0x01 sits directly after 0x00.
		/// </summary>
		public static readonly CONFIGSubcommand INTELLITONE_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x01, nameof(INTELLITONE_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand TOUCH_AUDIO_FEEDBACK = new CONFIGSubcommand(Command.CONFIG, 0x02, nameof(TOUCH_AUDIO_FEEDBACK), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0x03, with the common three-type set. The IDs keep climbing without gaps from 0x00
		/// through 0x15, so each line in that run is exactly one above the line before it. That
		/// makes the first skipped value easy to spot when it appears at FEATURE_MASK.
		/// </summary>
		public static readonly CONFIGSubcommand RINGER_VOLUME = new CONFIGSubcommand(Command.CONFIG, 0x03, nameof(RINGER_VOLUME), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand LOGIN_PASSWORD = new CONFIGSubcommand(Command.CONFIG, 0x04, nameof(LOGIN_PASSWORD), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand PHONE_PRESENCE = new CONFIGSubcommand(Command.CONFIG, 0x05, nameof(PHONE_PRESENCE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VOICE_TAGS = new CONFIGSubcommand(Command.CONFIG, 0x06, nameof(VOICE_TAGS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0x07 and the usual Read, Reply and Write set. No two IDs in this class are equal, but
		/// the class itself does not check that. A new entry must pick a value no other field uses,
		/// and keeping the lines in rising order makes a clash easy to see.
		/// </summary>
		public static readonly CONFIGSubcommand WIZARD_SCOPE = new CONFIGSubcommand(Command.CONFIG, 0x07, nameof(WIZARD_SCOPE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand CURRENT_LANGUAGE = new CONFIGSubcommand(Command.CONFIG, 0x08, nameof(CURRENT_LANGUAGE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DISPLAY_DIMMER_DELAY = new CONFIGSubcommand(Command.CONFIG, 0x09, nameof(DISPLAY_DIMMER_DELAY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0x0A, written in hex like every other ID in the table. A value of 10 in decimal would
		/// be the same int, but hex keeps the list easy to compare with its neighbours and with the
		/// gaps noted further down.
		/// </summary>
		public static readonly CONFIGSubcommand DISPLAY_BACKLIGHT_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x0A, nameof(DISPLAY_BACKLIGHT_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand EHOOK_PROTOCOL = new CONFIGSubcommand(Command.CONFIG, 0x0B, nameof(EHOOK_PROTOCOL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand TERMINATION_SWITCH = new CONFIGSubcommand(Command.CONFIG, 0x0C, nameof(TERMINATION_SWITCH), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MIC_GAIN = new CONFIGSubcommand(Command.CONFIG, 0x0D, nameof(MIC_GAIN), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand RF_POWER = new CONFIGSubcommand(Command.CONFIG, 0x0E, nameof(RF_POWER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VARIANT = new CONFIGSubcommand(Command.CONFIG, 0x0F, nameof(VARIANT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// PANIC is the first entry whose list adds Event to Read, Reply and Write. The same
		/// four-type set comes back at POWERSAVE, DSP_SIDETONE, EQUALIZER, HEAR_THROUGH_LEVEL, ANC
		/// and several entries near the end of the table.
		/// </summary>
		public static readonly CONFIGSubcommand PANIC = new CONFIGSubcommand(Command.CONFIG, 0x10, nameof(PANIC), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand FACTORY_DEFAULT = new CONFIGSubcommand(Command.CONFIG, 0x11, nameof(FACTORY_DEFAULT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// CURRENT_REGION is the first entry that lists only Read and Reply and has no Write.
		/// Compare DECT_REGION at 0x14, which lists all three, so the two region entries differ in
		/// whether a Write packet is among their packet types.
		/// </summary>
		public static readonly CONFIGSubcommand CURRENT_REGION = new CONFIGSubcommand(Command.CONFIG, 0x12, nameof(CURRENT_REGION), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand HS_RINGER = new CONFIGSubcommand(Command.CONFIG, 0x13, nameof(HS_RINGER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DECT_REGION = new CONFIGSubcommand(Command.CONFIG, 0x14, nameof(DECT_REGION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SOUND_MODE = new CONFIGSubcommand(Command.CONFIG, 0x15, nameof(SOUND_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// The IDs jump from 0x15 to 0x18, so 0x16 and 0x17 have no field in this class. IDs need
		/// not be contiguous. FEATURE_MASK and AVAILABLE_FEATURES, on the next line, both list only
		/// Read and Reply.
		/// </summary>
		public static readonly CONFIGSubcommand FEATURE_MASK = new CONFIGSubcommand(Command.CONFIG, 0x18, nameof(FEATURE_MASK), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand AVAILABLE_FEATURES = new CONFIGSubcommand(Command.CONFIG, 0x19, nameof(AVAILABLE_FEATURES), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand RECORD_CONVERSATION = new CONFIGSubcommand(Command.CONFIG, 0x1A, nameof(RECORD_CONVERSATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// POWERSAVE at 0x1B is the second entry with the four-type set that includes Event.
		/// IDLE_POWER_SAVE at 0x33 further down lists only the common three, so two entries with
		/// similar names can differ in their packet types.
		/// </summary>
		public static readonly CONFIGSubcommand POWERSAVE = new CONFIGSubcommand(Command.CONFIG, 0x1B, nameof(POWERSAVE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand FENLARIO_TUNE = new CONFIGSubcommand(Command.CONFIG, 0x1C, nameof(FENLARIO_TUNE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SKU_ID = new CONFIGSubcommand(Command.CONFIG, 0x1D, nameof(SKU_ID), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MUTE_REMINDER_INTERVAL = new CONFIGSubcommand(Command.CONFIG, 0x1E, nameof(MUTE_REMINDER_INTERVAL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// The IDs skip 0x1F between MUTE_REMINDER_INTERVAL at 0x1E and this entry at 0x20.
		/// USB_HID_SETTINGS keeps the usual three packet types.
		/// </summary>
		public static readonly CONFIGSubcommand USB_HID_SETTINGS = new CONFIGSubcommand(Command.CONFIG, 0x20, nameof(USB_HID_SETTINGS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_OPEN_HARDPHONE = new CONFIGSubcommand(Command.CONFIG, 0x21, nameof(AUTO_OPEN_HARDPHONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand PREFERRED_SOFTPHONE = new CONFIGSubcommand(Command.CONFIG, 0x22, nameof(PREFERRED_SOFTPHONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0x23 with Read, Reply and Write. The run of consecutive IDs goes on from 0x20 to 0x2B
		/// before the next gap.
		/// </summary>
		public static readonly CONFIGSubcommand LAST_VERSION = new CONFIGSubcommand(Command.CONFIG, 0x23, nameof(LAST_VERSION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_OPEN_SOFTPHONE = new CONFIGSubcommand(Command.CONFIG, 0x24, nameof(AUTO_OPEN_SOFTPHONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MUSIC_MODE = new CONFIGSubcommand(Command.CONFIG, 0x25, nameof(MUSIC_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand INTELLITONE_SOUND_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x26, nameof(INTELLITONE_SOUND_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BUTTON_FUNCTION = new CONFIGSubcommand(Command.CONFIG, 0x27, nameof(BUTTON_FUNCTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand EMERGENCY_NUMBER = new CONFIGSubcommand(Command.CONFIG, 0x28, nameof(EMERGENCY_NUMBER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VOICE_MAIL_NUMBER = new CONFIGSubcommand(Command.CONFIG, 0x29, nameof(VOICE_MAIL_NUMBER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SPEED_NUMBER = new CONFIGSubcommand(Command.CONFIG, 0x2A, nameof(SPEED_NUMBER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// DONT_USE lists only Read and Reply, with no Write. The next ID is 0x2D, so 0x2C has no
		/// field here.
		/// </summary>
		public static readonly CONFIGSubcommand DONT_USE = new CONFIGSubcommand(Command.CONFIG, 0x2B, nameof(DONT_USE), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand EXPOSURE_LOGGING = new CONFIGSubcommand(Command.CONFIG, 0x2D, nameof(EXPOSURE_LOGGING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// INCIDENT_LOGGING at 0x2E and EXPOSURE_LOGGING at 0x2D, just above, both list the usual
		/// three packet types. DONT_USE2 on the next line, at 0x2F, drops Write again.
		/// </summary>
		public static readonly CONFIGSubcommand INCIDENT_LOGGING = new CONFIGSubcommand(Command.CONFIG, 0x2E, nameof(INCIDENT_LOGGING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// DONT_USE2 has the same Read and Reply set as DONT_USE at 0x2B, only its ID and name
		/// differ.
		/// </summary>
		public static readonly CONFIGSubcommand DONT_USE2 = new CONFIGSubcommand(Command.CONFIG, 0x2F, nameof(DONT_USE2), new[] { PacketType.Read, PacketType.Reply });
		/// <summary>
		/// INFO_FROM_BASE, and SPK_GAIN on the next line, list only Read and Reply. That makes
		/// three Read and Reply entries in a row, at 0x2F, 0x30 and 0x31.
		/// </summary>
		public static readonly CONFIGSubcommand INFO_FROM_BASE = new CONFIGSubcommand(Command.CONFIG, 0x30, nameof(INFO_FROM_BASE), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand SPK_GAIN = new CONFIGSubcommand(Command.CONFIG, 0x31, nameof(SPK_GAIN), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand SINGLE_CALL_CONF = new CONFIGSubcommand(Command.CONFIG, 0x32, nameof(SINGLE_CALL_CONF), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IDLE_POWER_SAVE = new CONFIGSubcommand(Command.CONFIG, 0x33, nameof(IDLE_POWER_SAVE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// TIME at 0x34 takes the common three types. The IDs then skip 0x36 between
		/// HS_TOUCH_SENSOR at 0x35 and ANC_GAIN at 0x37.
		/// </summary>
		public static readonly CONFIGSubcommand TIME = new CONFIGSubcommand(Command.CONFIG, 0x34, nameof(TIME), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HS_TOUCH_SENSOR = new CONFIGSubcommand(Command.CONFIG, 0x35, nameof(HS_TOUCH_SENSOR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ANC_GAIN lists Reply and nothing else. It is the only entry in the table whose array
		/// holds Reply alone, with no Read to pair it with.
		/// </summary>
		public static readonly CONFIGSubcommand ANC_GAIN = new CONFIGSubcommand(Command.CONFIG, 0x37, nameof(ANC_GAIN), new[] { PacketType.Reply });
		/// <summary>
		/// SOUND_MODE_2 at 0x38 has Read, Reply and Write, like SOUND_MODE at 0x15. The suffix in
		/// its name does not follow on from that ID in any way.
		/// </summary>
		public static readonly CONFIGSubcommand SOUND_MODE_2 = new CONFIGSubcommand(Command.CONFIG, 0x38, nameof(SOUND_MODE_2), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BUSYLIGHT = new CONFIGSubcommand(Command.CONFIG, 0x39, nameof(BUSYLIGHT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HS_VOICE_PROMPTS = new CONFIGSubcommand(Command.CONFIG, 0x3A, nameof(HS_VOICE_PROMPTS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HS_MOTION_SENSOR = new CONFIGSubcommand(Command.CONFIG, 0x3B, nameof(HS_MOTION_SENSOR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_REJECT_BG_WAITING = new CONFIGSubcommand(Command.CONFIG, 0x3C, nameof(AUTO_REJECT_BG_WAITING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand RINGTONE_TYPE = new CONFIGSubcommand(Command.CONFIG, 0x3D, nameof(RINGTONE_TYPE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand RING_ON_SECOND_INCOMING_CALL = new CONFIGSubcommand(Command.CONFIG, 0x3E, nameof(RING_ON_SECOND_INCOMING_CALL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BUTTON_SOUNDS = new CONFIGSubcommand(Command.CONFIG, 0x3F, nameof(BUTTON_SOUNDS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// AUTO_PAIRING at 0x40, common set. The next ID after 0x41 is 0x43, so 0x42 has no field
		/// here.
		/// </summary>
		public static readonly CONFIGSubcommand AUTO_PAIRING = new CONFIGSubcommand(Command.CONFIG, 0x40, nameof(AUTO_PAIRING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_ACTIVATED_CALL_ACTION = new CONFIGSubcommand(Command.CONFIG, 0x41, nameof(AUTO_ACTIVATED_CALL_ACTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// HS_VOICE_VARIANT follows the gap at 0x42 and lists only Read and Reply.
		/// </summary>
		public static readonly CONFIGSubcommand HS_VOICE_VARIANT = new CONFIGSubcommand(Command.CONFIG, 0x43, nameof(HS_VOICE_VARIANT), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand WHITE_NOISE_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x44, nameof(WHITE_NOISE_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ACCEPT_CALL_ON_UNDOCK = new CONFIGSubcommand(Command.CONFIG, 0x45, nameof(ACCEPT_CALL_ON_UNDOCK), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// BRIDGING at 0x47 follows a skipped 0x46. CONFERENCE at 0x48 on the next line goes on
		/// with the common three-type set.
		/// </summary>
		public static readonly CONFIGSubcommand BRIDGING = new CONFIGSubcommand(Command.CONFIG, 0x47, nameof(BRIDGING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand CONFERENCE = new CONFIGSubcommand(Command.CONFIG, 0x48, nameof(CONFERENCE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// MOBILE_PHONE_DISABLE lists only Read and Reply, even though CTRL_BUSYLIGHT and most
		/// entries around it also list Write.
		/// </summary>
		public static readonly CONFIGSubcommand MOBILE_PHONE_DISABLE = new CONFIGSubcommand(Command.CONFIG, 0x49, nameof(MOBILE_PHONE_DISABLE), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand CTRL_BUSYLIGHT = new CONFIGSubcommand(Command.CONFIG, 0x4A, nameof(CTRL_BUSYLIGHT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand G616_SOUND_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x4B, nameof(G616_SOUND_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SOFTPHONE_INTEGRATION = new CONFIGSubcommand(Command.CONFIG, 0x4C, nameof(SOFTPHONE_INTEGRATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand OTA_PAIRING = new CONFIGSubcommand(Command.CONFIG, 0x4D, nameof(OTA_PAIRING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand OUT_OF_RANGE_WHITE_NOISE = new CONFIGSubcommand(Command.CONFIG, 0x4E, nameof(OUT_OF_RANGE_WHITE_NOISE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand USB_DEVICE_TYPE = new CONFIGSubcommand(Command.CONFIG, 0x4F, nameof(USB_DEVICE_TYPE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// UNDOCK_OPEN_AUDIO_LINK starts a block from 0x50 to 0x55 where most entries list only
		/// Read and Reply. The exception is AUDIO_STREAMING at 0x54, which lists Write as well.
		/// OPEN_LINK_WHEN_UNDOCKED at 0x67 lists all three types.
		/// </summary>
		public static readonly CONFIGSubcommand UNDOCK_OPEN_AUDIO_LINK = new CONFIGSubcommand(Command.CONFIG, 0x50, nameof(UNDOCK_OPEN_AUDIO_LINK), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand SYSTEM_ID = new CONFIGSubcommand(Command.CONFIG, 0x51, nameof(SYSTEM_ID), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand ANC_LED = new CONFIGSubcommand(Command.CONFIG, 0x52, nameof(ANC_LED), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand ANC_MONITOR_LED = new CONFIGSubcommand(Command.CONFIG, 0x53, nameof(ANC_MONITOR_LED), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand AUDIO_STREAMING = new CONFIGSubcommand(Command.CONFIG, 0x54, nameof(AUDIO_STREAMING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// HOOK_FILTER at 0x55 lists only Read and Reply. BLUETOOTH_NAME at 0x56, on the next line,
		/// returns to the full set.
		/// </summary>
		public static readonly CONFIGSubcommand HOOK_FILTER = new CONFIGSubcommand(Command.CONFIG, 0x55, nameof(HOOK_FILTER), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand BLUETOOTH_NAME = new CONFIGSubcommand(Command.CONFIG, 0x56, nameof(BLUETOOTH_NAME), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// VIBRA at 0x58 follows a skipped 0x57.
		/// </summary>
		public static readonly CONFIGSubcommand VIBRA = new CONFIGSubcommand(Command.CONFIG, 0x58, nameof(VIBRA), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IN_EAR_DETECT = new CONFIGSubcommand(Command.CONFIG, 0x59, nameof(IN_EAR_DETECT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VOICE_DIAL = new CONFIGSubcommand(Command.CONFIG, 0x5A, nameof(VOICE_DIAL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ASSET_TAG = new CONFIGSubcommand(Command.CONFIG, 0x5B, nameof(ASSET_TAG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BUTTON_SWAP_FUNCTION = new CONFIGSubcommand(Command.CONFIG, 0x5C, nameof(BUTTON_SWAP_FUNCTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NDAVC = new CONFIGSubcommand(Command.CONFIG, 0x5D, nameof(NDAVC), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand PUBLIC_MODE = new CONFIGSubcommand(Command.CONFIG, 0x5E, nameof(PUBLIC_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// SINGLE_NUMBER_REACH at 0x60 follows a skipped 0x5F after PUBLIC_MODE at 0x5E.
		/// </summary>
		public static readonly CONFIGSubcommand SINGLE_NUMBER_REACH = new CONFIGSubcommand(Command.CONFIG, 0x60, nameof(SINGLE_NUMBER_REACH), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DISPLAY_DIMMED_BACKLIGHT_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x61, nameof(DISPLAY_DIMMED_BACKLIGHT_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IDLE_SCREEN = new CONFIGSubcommand(Command.CONFIG, 0x62, nameof(IDLE_SCREEN), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// Both 0x63 and 0x64 are skipped between IDLE_SCREEN at 0x62 and this entry at 0x65.
		/// </summary>
		public static readonly CONFIGSubcommand TIME_DISPLAY_FORMAT = new CONFIGSubcommand(Command.CONFIG, 0x65, nameof(TIME_DISPLAY_FORMAT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DEFAULT_TARGET = new CONFIGSubcommand(Command.CONFIG, 0x66, nameof(DEFAULT_TARGET), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand OPEN_LINK_WHEN_UNDOCKED = new CONFIGSubcommand(Command.CONFIG, 0x67, nameof(OPEN_LINK_WHEN_UNDOCKED), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SIDETONE_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x68, nameof(SIDETONE_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ECO_MODE = new CONFIGSubcommand(Command.CONFIG, 0x69, nameof(ECO_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DOCKING_FEEDBACK = new CONFIGSubcommand(Command.CONFIG, 0x6A, nameof(DOCKING_FEEDBACK), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand INDICATE_AVAILABLE = new CONFIGSubcommand(Command.CONFIG, 0x6B, nameof(INDICATE_AVAILABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// LIGHT_INTENSITY_GREEN, LIGHT_INTENSITY_RED and BUSYLIGHT_HANDLE_KNOWN_ADDR_DB, at 0x6C
		/// to 0x6E, list only Read and Reply. They sit between entries that also list Write.
		/// </summary>
		public static readonly CONFIGSubcommand LIGHT_INTENSITY_GREEN = new CONFIGSubcommand(Command.CONFIG, 0x6C, nameof(LIGHT_INTENSITY_GREEN), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand LIGHT_INTENSITY_RED = new CONFIGSubcommand(Command.CONFIG, 0x6D, nameof(LIGHT_INTENSITY_RED), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand BUSYLIGHT_HANDLE_KNOWN_ADDR_DB = new CONFIGSubcommand(Command.CONFIG, 0x6E, nameof(BUSYLIGHT_HANDLE_KNOWN_ADDR_DB), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand IGNORE_BACKGROUND_WAITING_CALL = new CONFIGSubcommand(Command.CONFIG, 0x6F, nameof(IGNORE_BACKGROUND_WAITING_CALL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand LOW_BATTERY_AUDIO_NOTIFICATIONS = new CONFIGSubcommand(Command.CONFIG, 0x70, nameof(LOW_BATTERY_AUDIO_NOTIFICATIONS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand OUT_OF_RANGE_NOTIFICATION = new CONFIGSubcommand(Command.CONFIG, 0x71, nameof(OUT_OF_RANGE_NOTIFICATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ECHO_CANCEL lists only Read and Reply. The next ID, 0x74, skips 0x73.
		/// </summary>
		public static readonly CONFIGSubcommand ECHO_CANCEL = new CONFIGSubcommand(Command.CONFIG, 0x72, nameof(ECHO_CANCEL), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand CURRENT_TUNES_LANGUAGE = new CONFIGSubcommand(Command.CONFIG, 0x74, nameof(CURRENT_TUNES_LANGUAGE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IDLE_SCREEN_TEXT = new CONFIGSubcommand(Command.CONFIG, 0x75, nameof(IDLE_SCREEN_TEXT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HEAR_THROUGH = new CONFIGSubcommand(Command.CONFIG, 0x76, nameof(HEAR_THROUGH), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand CALL_ID_PROMPT = new CONFIGSubcommand(Command.CONFIG, 0x77, nameof(CALL_ID_PROMPT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand POWER_NAP = new CONFIGSubcommand(Command.CONFIG, 0x78, nameof(POWER_NAP), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HID_DEVICE = new CONFIGSubcommand(Command.CONFIG, 0x79, nameof(HID_DEVICE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// The IDs jump from 0x79 to 0x7C, leaving 0x7A and 0x7B without fields. DSP_SIDETONE adds
		/// Event to the common set, and so does EQUALIZER on the next line. EQUALIZER_ENABLE at
		/// 0x7E does not.
		/// </summary>
		public static readonly CONFIGSubcommand DSP_SIDETONE = new CONFIGSubcommand(Command.CONFIG, 0x7C, nameof(DSP_SIDETONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand EQUALIZER = new CONFIGSubcommand(Command.CONFIG, 0x7D, nameof(EQUALIZER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand EQUALIZER_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0x7E, nameof(EQUALIZER_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BLE_CONNECTION_INTERVAL = new CONFIGSubcommand(Command.CONFIG, 0x7F, nameof(BLE_CONNECTION_INTERVAL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// HEAR_THROUGH_LEVEL at 0x81 follows a skipped 0x80 and lists Event. HEAR_THROUGH at 0x76
		/// has only the common three, so the level entry and the on/off entry differ.
		/// </summary>
		public static readonly CONFIGSubcommand HEAR_THROUGH_LEVEL = new CONFIGSubcommand(Command.CONFIG, 0x81, nameof(HEAR_THROUGH_LEVEL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand SPEAKER = new CONFIGSubcommand(Command.CONFIG, 0x82, nameof(SPEAKER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NFMI_AUTO_PAUSE_AND_RESUME = new CONFIGSubcommand(Command.CONFIG, 0x83, nameof(NFMI_AUTO_PAUSE_AND_RESUME), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HARDPHONE_NARROWBAND_FILTER = new CONFIGSubcommand(Command.CONFIG, 0x84, nameof(HARDPHONE_NARROWBAND_FILTER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SIDETONE_MUTE = new CONFIGSubcommand(Command.CONFIG, 0x85, nameof(SIDETONE_MUTE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HALL_SENSOR = new CONFIGSubcommand(Command.CONFIG, 0x86, nameof(HALL_SENSOR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ANC at 0x87 lists Event with Read, Reply and Write. After it the IDs jump to 0x8A,
		/// leaving 0x88 and 0x89 without fields.
		/// </summary>
		public static readonly CONFIGSubcommand ANC = new CONFIGSubcommand(Command.CONFIG, 0x87, nameof(ANC), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand SELECT_BUTTON_FUNCTION = new CONFIGSubcommand(Command.CONFIG, 0x8A, nameof(SELECT_BUTTON_FUNCTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// SPEED_NUMBER2 at 0x8B has the same three packet types as SPEED_NUMBER at 0x2A. The
		/// trailing digit is part of the name only.
		/// </summary>
		public static readonly CONFIGSubcommand SPEED_NUMBER2 = new CONFIGSubcommand(Command.CONFIG, 0x8B, nameof(SPEED_NUMBER2), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand EASY_PAIRING = new CONFIGSubcommand(Command.CONFIG, 0x8C, nameof(EASY_PAIRING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand DECT_ENV_MODE = new CONFIGSubcommand(Command.CONFIG, 0x8D, nameof(DECT_ENV_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_PAUSE_MUSIC = new CONFIGSubcommand(Command.CONFIG, 0x8E, nameof(AUTO_PAUSE_MUSIC), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_MUTE_CALL_AUDIO = new CONFIGSubcommand(Command.CONFIG, 0x8F, nameof(AUTO_MUTE_CALL_AUDIO), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand INACTIVITY_INTERVAL = new CONFIGSubcommand(Command.CONFIG, 0x90, nameof(INACTIVITY_INTERVAL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_ANSWER_CALL = new CONFIGSubcommand(Command.CONFIG, 0x91, nameof(AUTO_ANSWER_CALL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ON_HEAD_DETECTION = new CONFIGSubcommand(Command.CONFIG, 0x92, nameof(ON_HEAD_DETECTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ALWAYS_ON_VOICE = new CONFIGSubcommand(Command.CONFIG, 0x93, nameof(ALWAYS_ON_VOICE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// AUTOMATIC_SPEECH_RECOGNITION at 0x95 follows a skipped 0x94.
		/// </summary>
		public static readonly CONFIGSubcommand AUTOMATIC_SPEECH_RECOGNITION = new CONFIGSubcommand(Command.CONFIG, 0x95, nameof(AUTOMATIC_SPEECH_RECOGNITION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand USB_HOST_WHITELIST = new CONFIGSubcommand(Command.CONFIG, 0x96, nameof(USB_HOST_WHITELIST), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MSTEAMS_FEATURE = new CONFIGSubcommand(Command.CONFIG, 0x97, nameof(MSTEAMS_FEATURE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BOOMARM_ROTATION_ACTION = new CONFIGSubcommand(Command.CONFIG, 0x98, nameof(BOOMARM_ROTATION_ACTION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand STREAM_PRIORITY = new CONFIGSubcommand(Command.CONFIG, 0x99, nameof(STREAM_PRIORITY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand USER_BUTTONS = new CONFIGSubcommand(Command.CONFIG, 0x9A, nameof(USER_BUTTONS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand USER_BUTTONS_DEFAULT = new CONFIGSubcommand(Command.CONFIG, 0x9B, nameof(USER_BUTTONS_DEFAULT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// MYSOUND_EQUALIZER and MYSOUND_EQUALIZER_ENABLE list the common three types. EQUALIZER at
		/// 0x7D also lists Event, so similarly named pairs can differ in their packet sets.
		/// </summary>
		public static readonly CONFIGSubcommand MYSOUND_EQUALIZER = new CONFIGSubcommand(Command.CONFIG, 0x9C, nameof(MYSOUND_EQUALIZER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MYSOUND_EQUALIZER_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0x9D, nameof(MYSOUND_EQUALIZER_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand POWER_FREQ = new CONFIGSubcommand(Command.CONFIG, 0x9E, nameof(POWER_FREQ), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ACTIVE_SPEAKER_LATENCY = new CONFIGSubcommand(Command.CONFIG, 0x9F, nameof(ACTIVE_SPEAKER_LATENCY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0xA0 begins a consecutive run up to 0xAD in which every entry lists all three common
		/// types, except PTZ_PRESET and USER_BUTTONS_CONTEXTS.
		/// </summary>
		public static readonly CONFIGSubcommand AUTO_WHITE_BALANCE = new CONFIGSubcommand(Command.CONFIG, 0xA0, nameof(AUTO_WHITE_BALANCE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand AUTO_ZOOM_CROPPING = new CONFIGSubcommand(Command.CONFIG, 0xA1, nameof(AUTO_ZOOM_CROPPING), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand FIELD_OF_VIEW = new CONFIGSubcommand(Command.CONFIG, 0xA2, nameof(FIELD_OF_VIEW), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HDR = new CONFIGSubcommand(Command.CONFIG, 0xA3, nameof(HDR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand INTELLIGENT_ZOOM_LATENCY = new CONFIGSubcommand(Command.CONFIG, 0xA4, nameof(INTELLIGENT_ZOOM_LATENCY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IMAGE_CONTROL_DEFAULT = new CONFIGSubcommand(Command.CONFIG, 0xA5, nameof(IMAGE_CONTROL_DEFAULT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VIDEO_MODE = new CONFIGSubcommand(Command.CONFIG, 0xA6, nameof(VIDEO_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// PTZ_PRESET is the first entry that lists Write alone, with no Read or Reply. By its
		/// list, this ID can be written but has no read-back packet type.
		/// </summary>
		public static readonly CONFIGSubcommand PTZ_PRESET = new CONFIGSubcommand(Command.CONFIG, 0xA7, nameof(PTZ_PRESET), new[] { PacketType.Write });
		public static readonly CONFIGSubcommand ROOM_DEF_TRIGGER = new CONFIGSubcommand(Command.CONFIG, 0xA8, nameof(ROOM_DEF_TRIGGER), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SECOND_STREAM = new CONFIGSubcommand(Command.CONFIG, 0xA9, nameof(SECOND_STREAM), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand WHITEBOARD_CORNERS = new CONFIGSubcommand(Command.CONFIG, 0xAA, nameof(WHITEBOARD_CORNERS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand TRANSITION_STYLE = new CONFIGSubcommand(Command.CONFIG, 0xAB, nameof(TRANSITION_STYLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand EARCUP_MICS = new CONFIGSubcommand(Command.CONFIG, 0xAC, nameof(EARCUP_MICS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// USER_BUTTONS_CONTEXTS lists only Read and Reply, unlike USER_BUTTONS and
		/// USER_BUTTONS_DEFAULT at 0x9A and 0x9B. After it, 0xAE is skipped.
		/// </summary>
		public static readonly CONFIGSubcommand USER_BUTTONS_CONTEXTS = new CONFIGSubcommand(Command.CONFIG, 0xAD, nameof(USER_BUTTONS_CONTEXTS), new[] { PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand CALL_BEGIN_TONE = new CONFIGSubcommand(Command.CONFIG, 0xAF, nameof(CALL_BEGIN_TONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_DHCP_ETHERNET = new CONFIGSubcommand(Command.CONFIG, 0xB0, nameof(NETWORK_DHCP_ETHERNET), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// The network entries skip 0xB1, 0xB5 and 0xB8. Ethernet uses 0xB0, 0xB2 and 0xB3, WLAN
		/// uses 0xB4, 0xB6 and 0xB7, and HWADDR_BLUETOOTH uses 0xB9. Each of them lists the common
		/// three types.
		/// </summary>
		public static readonly CONFIGSubcommand NETWORK_HWADDR_ETHERNET = new CONFIGSubcommand(Command.CONFIG, 0xB2, nameof(NETWORK_HWADDR_ETHERNET), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_ENABLED_ETHERNET = new CONFIGSubcommand(Command.CONFIG, 0xB3, nameof(NETWORK_ENABLED_ETHERNET), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_DHCP_WLAN = new CONFIGSubcommand(Command.CONFIG, 0xB4, nameof(NETWORK_DHCP_WLAN), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_HWADDR_WLAN = new CONFIGSubcommand(Command.CONFIG, 0xB6, nameof(NETWORK_HWADDR_WLAN), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_ENABLED_WLAN = new CONFIGSubcommand(Command.CONFIG, 0xB7, nameof(NETWORK_ENABLED_WLAN), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HWADDR_BLUETOOTH = new CONFIGSubcommand(Command.CONFIG, 0xB9, nameof(HWADDR_BLUETOOTH), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NETWORK_REMOTE_MANAGEMENT_FLAG = new CONFIGSubcommand(Command.CONFIG, 0xBA, nameof(NETWORK_REMOTE_MANAGEMENT_FLAG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SYNC_PKT_TYPE = new CONFIGSubcommand(Command.CONFIG, 0xBB, nameof(SYNC_PKT_TYPE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand CALL_ACCEPTED_SOUND = new CONFIGSubcommand(Command.CONFIG, 0xBC, nameof(CALL_ACCEPTED_SOUND), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ANC_HT_SOUND_SETTINGS at 0xBE follows a skipped 0xBD.
		/// </summary>
		public static readonly CONFIGSubcommand ANC_HT_SOUND_SETTINGS = new CONFIGSubcommand(Command.CONFIG, 0xBE, nameof(ANC_HT_SOUND_SETTINGS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SOUND_MODE_LOOP = new CONFIGSubcommand(Command.CONFIG, 0xBF, nameof(SOUND_MODE_LOOP), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MYSOUND_AUDIOGRAMS = new CONFIGSubcommand(Command.CONFIG, 0xC0, nameof(MYSOUND_AUDIOGRAMS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// MYSOUND_AUDIOGRAMS_RESET lists only Event and Write, in that order, and no Read or
		/// Reply. MYSOUND_AUDIOGRAMS on the line above lists Read, Reply and Write.
		/// </summary>
		public static readonly CONFIGSubcommand MYSOUND_AUDIOGRAMS_RESET = new CONFIGSubcommand(Command.CONFIG, 0xC1, nameof(MYSOUND_AUDIOGRAMS_RESET), new[] { PacketType.Event, PacketType.Write });
		public static readonly CONFIGSubcommand MYSOUND_CALLS_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xC2, nameof(MYSOUND_CALLS_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ROOM_CAPACITY_NOTIFICATION = new CONFIGSubcommand(Command.CONFIG, 0xC3, nameof(ROOM_CAPACITY_NOTIFICATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ROOM_CAPACITY = new CONFIGSubcommand(Command.CONFIG, 0xC4, nameof(ROOM_CAPACITY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NOTIFICATION_STYLE = new CONFIGSubcommand(Command.CONFIG, 0xC5, nameof(NOTIFICATION_STYLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NOTIFICATION = new CONFIGSubcommand(Command.CONFIG, 0xC6, nameof(NOTIFICATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand STITCH_MODE = new CONFIGSubcommand(Command.CONFIG, 0xC7, nameof(STITCH_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ENABLE_MIC = new CONFIGSubcommand(Command.CONFIG, 0xC8, nameof(ENABLE_MIC), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand VIDEO_ORIENTATION = new CONFIGSubcommand(Command.CONFIG, 0xC9, nameof(VIDEO_ORIENTATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand FIELD_OF_VIEW_SINGLE = new CONFIGSubcommand(Command.CONFIG, 0xCA, nameof(FIELD_OF_VIEW_SINGLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand PEOPLE_COUNT_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xCB, nameof(PEOPLE_COUNT_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// CONTRAST_ENH at 0xCE follows two skipped IDs, 0xCC and 0xCD, after PEOPLE_COUNT_ENABLE
		/// at 0xCB.
		/// </summary>
		public static readonly CONFIGSubcommand CONTRAST_ENH = new CONFIGSubcommand(Command.CONFIG, 0xCE, nameof(CONTRAST_ENH), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand BT_BLE_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xCF, nameof(BT_BLE_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand WLAN_SSID = new CONFIGSubcommand(Command.CONFIG, 0xD0, nameof(WLAN_SSID), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand WLAN_MODE = new CONFIGSubcommand(Command.CONFIG, 0xD1, nameof(WLAN_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// WLAN_PSK lists Write only. WLAN_SSID and WLAN_MODE, just above, list Read, Reply and
		/// Write, so among the three WLAN entries only this one has no Read or Reply type.
		/// </summary>
		public static readonly CONFIGSubcommand WLAN_PSK = new CONFIGSubcommand(Command.CONFIG, 0xD2, nameof(WLAN_PSK), new[] { PacketType.Write });
		/// <summary>
		/// CERTIFICATE_UPDATE is also Write only. The next ID, 0xD5, skips 0xD4.
		/// </summary>
		public static readonly CONFIGSubcommand CERTIFICATE_UPDATE = new CONFIGSubcommand(Command.CONFIG, 0xD3, nameof(CERTIFICATE_UPDATE), new[] { PacketType.Write });
		/// <summary>
		/// This array holds the same three members as the common set, only listed as Write, Read,
		/// Reply. I8021X_AUTHENTICATION_MODE, SMART_RINGER, AUTOMATIC_UI_SWAP and
		/// REQUEST_DEBUG_FEATURES use the same order.
		/// </summary>
		public static readonly CONFIGSubcommand ENABLE_DEBUG_FEATURES = new CONFIGSubcommand(Command.CONFIG, 0xD5, nameof(ENABLE_DEBUG_FEATURES), new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand PLAZA_MODE = new CONFIGSubcommand(Command.CONFIG, 0xD6, nameof(PLAZA_MODE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// I8021X_IDENTITY lists Write only. I8021X_AUTHENTICATION_MODE on the next line lists all
		/// three common types.
		/// </summary>
		public static readonly CONFIGSubcommand I8021X_IDENTITY = new CONFIGSubcommand(Command.CONFIG, 0xD7, nameof(I8021X_IDENTITY), new[] { PacketType.Write });
		public static readonly CONFIGSubcommand I8021X_AUTHENTICATION_MODE = new CONFIGSubcommand(Command.CONFIG, 0xD8, nameof(I8021X_AUTHENTICATION_MODE), new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand PTT_LOCK = new CONFIGSubcommand(Command.CONFIG, 0xD9, nameof(PTT_LOCK), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SMART_RINGER = new CONFIGSubcommand(Command.CONFIG, 0xDA, nameof(SMART_RINGER), new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand AUTOMATIC_UI_SWAP = new CONFIGSubcommand(Command.CONFIG, 0xDB, nameof(AUTOMATIC_UI_SWAP), new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand BACKGROUND_SEGMENTATION = new CONFIGSubcommand(Command.CONFIG, 0xDC, nameof(BACKGROUND_SEGMENTATION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// IOTEDGE_ENABLE at 0xDD lists Read, Reply and Write. IOTEDGE_CONFIG at 0xE2 lists Write
		/// only, so the enable flag and the config entry differ.
		/// </summary>
		public static readonly CONFIGSubcommand IOTEDGE_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xDD, nameof(IOTEDGE_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand NTPSEC_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xDE, nameof(NTPSEC_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ALLOW_4K = new CONFIGSubcommand(Command.CONFIG, 0xDF, nameof(ALLOW_4K), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// NTPSEC_CONFIG at 0xE1 follows a skipped 0xE0. Unlike IOTEDGE_CONFIG on the next line, it
		/// keeps Read and Reply.
		/// </summary>
		public static readonly CONFIGSubcommand NTPSEC_CONFIG = new CONFIGSubcommand(Command.CONFIG, 0xE1, nameof(NTPSEC_CONFIG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand IOTEDGE_CONFIG = new CONFIGSubcommand(Command.CONFIG, 0xE2, nameof(IOTEDGE_CONFIG), new[] { PacketType.Write });
		public static readonly CONFIGSubcommand VOICE_INDICATOR = new CONFIGSubcommand(Command.CONFIG, 0xE3, nameof(VOICE_INDICATOR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// SPATIAL_SOUND at 0xE4 adds Event to the common three types.
		/// </summary>
		public static readonly CONFIGSubcommand SPATIAL_SOUND = new CONFIGSubcommand(Command.CONFIG, 0xE4, nameof(SPATIAL_SOUND), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand SPOTIFY_ONE_TAP = new CONFIGSubcommand(Command.CONFIG, 0xE5, nameof(SPOTIFY_ONE_TAP), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand ROOM_BOUNDARY = new CONFIGSubcommand(Command.CONFIG, 0xE6, nameof(ROOM_BOUNDARY), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand SLEEP_MODE_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xE7, nameof(SLEEP_MODE_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand PEOPLE_COUNT_LED_ENABLE = new CONFIGSubcommand(Command.CONFIG, 0xE8, nameof(PEOPLE_COUNT_LED_ENABLE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// SLEEP_MODE_STATUS at 0xEB follows two skipped IDs, 0xE9 and 0xEA. It lists Event, while
		/// SLEEP_MODE_ENABLE at 0xE7 lists only the common three.
		/// </summary>
		public static readonly CONFIGSubcommand SLEEP_MODE_STATUS = new CONFIGSubcommand(Command.CONFIG, 0xEB, nameof(SLEEP_MODE_STATUS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand TIMEZONE = new CONFIGSubcommand(Command.CONFIG, 0xEC, nameof(TIMEZONE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// ID 0xED lists Write only, like PTZ_PRESET, WLAN_PSK, CERTIFICATE_UPDATE, I8021X_IDENTITY
		/// and IOTEDGE_CONFIG.
		/// </summary>
		public static readonly CONFIGSubcommand JABRAPLUSCFG = new CONFIGSubcommand(Command.CONFIG, 0xED, nameof(JABRAPLUSCFG), new[] { PacketType.Write });
		public static readonly CONFIGSubcommand NETPROXYCFG = new CONFIGSubcommand(Command.CONFIG, 0xEE, nameof(NETPROXYCFG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// WIND_ADAPTIVE, AUTO_HT_FOR_SINGLE_EARBUD and AUTO_VOLUME_CONTROL, at 0xEF to 0xF1, each
		/// list Event with Read, Reply and Write.
		/// </summary>
		public static readonly CONFIGSubcommand WIND_ADAPTIVE = new CONFIGSubcommand(Command.CONFIG, 0xEF, nameof(WIND_ADAPTIVE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand AUTO_HT_FOR_SINGLE_EARBUD = new CONFIGSubcommand(Command.CONFIG, 0xF0, nameof(AUTO_HT_FOR_SINGLE_EARBUD), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand AUTO_VOLUME_CONTROL = new CONFIGSubcommand(Command.CONFIG, 0xF1, nameof(AUTO_VOLUME_CONTROL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		/// <summary>
		/// SHARED_DEVICE_MODE lists all four packet types in the order Write, Event, Read, Reply.
		/// FLW_COMMUNICATION_PROTOCOLS at 0xFD uses the same order.
		/// </summary>
		public static readonly CONFIGSubcommand SHARED_DEVICE_MODE = new CONFIGSubcommand(Command.CONFIG, 0xF2, nameof(SHARED_DEVICE_MODE), new[] { PacketType.Write, PacketType.Event, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand JABRAPLUS_MANAGEMENT_FLAG = new CONFIGSubcommand(Command.CONFIG, 0xF3, nameof(JABRAPLUS_MANAGEMENT_FLAG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand MUTE_BEHAVIOR = new CONFIGSubcommand(Command.CONFIG, 0xF4, nameof(MUTE_BEHAVIOR), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// REQUEST_DEBUG_FEATURES at 0xF5 uses the Write, Read, Reply order, like
		/// ENABLE_DEBUG_FEATURES at 0xD5.
		/// </summary>
		public static readonly CONFIGSubcommand REQUEST_DEBUG_FEATURES = new CONFIGSubcommand(Command.CONFIG, 0xF5, nameof(REQUEST_DEBUG_FEATURES), new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
		/// <summary>
		/// SPEAKER_OUT_CONFIG and AUX_OUT_CONFIG each list Event with the common three types.
		/// </summary>
		public static readonly CONFIGSubcommand SPEAKER_OUT_CONFIG = new CONFIGSubcommand(Command.CONFIG, 0xF6, nameof(SPEAKER_OUT_CONFIG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand AUX_OUT_CONFIG = new CONFIGSubcommand(Command.CONFIG, 0xF7, nameof(AUX_OUT_CONFIG), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
		public static readonly CONFIGSubcommand USER_FACTORY_DEFAULT = new CONFIGSubcommand(Command.CONFIG, 0xF8, nameof(USER_FACTORY_DEFAULT), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand HOST_VOLUME_CONTROL = new CONFIGSubcommand(Command.CONFIG, 0xF9, nameof(HOST_VOLUME_CONTROL), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// LE_AUDIO_CIS_CONNECTIONS at 0xFB follows a skipped 0xFA. The next entry, at 0xFD, skips
		/// 0xFC.
		/// </summary>
		public static readonly CONFIGSubcommand LE_AUDIO_CIS_CONNECTIONS = new CONFIGSubcommand(Command.CONFIG, 0xFB, nameof(LE_AUDIO_CIS_CONNECTIONS), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		public static readonly CONFIGSubcommand FLW_COMMUNICATION_PROTOCOLS = new CONFIGSubcommand(Command.CONFIG, 0xFD, nameof(FLW_COMMUNICATION_PROTOCOLS), new[] { PacketType.Write, PacketType.Event, PacketType.Read, PacketType.Reply });
		public static readonly CONFIGSubcommand FLW_TX_NOISE_SUPPRESSION = new CONFIGSubcommand(Command.CONFIG, 0xFE, nameof(FLW_TX_NOISE_SUPPRESSION), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
		/// <summary>
		/// 0xFF is 255, the last and highest ID in this table. MANUAL_MICROPHONE_GAIN_AGC_OVERRIDE
		/// lists Event along with Read, Reply and Write.
		/// </summary>
		public static readonly CONFIGSubcommand MANUAL_MICROPHONE_GAIN_AGC_OVERRIDE = new CONFIGSubcommand(Command.CONFIG, 0xFF, nameof(MANUAL_MICROPHONE_GAIN_AGC_OVERRIDE), new[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
	}
}
