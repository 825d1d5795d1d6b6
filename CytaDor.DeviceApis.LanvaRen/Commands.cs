/*
 * Defines, for each command group, a fixed set of subcommand values, each a static readonly object
 * that pairs the group's Command with a numeric id, a name string and the packet types it is
 * listed with. Every class has only a private constructor, so its static fields are the whole set
 * of its values and no code outside the class can add more. Ids are only unique inside one class:
 * 0, 1, 2 and so on recur in several groups, so a subcommand is identified by its Command and its
 * id taken together. All storage and lookup of these four values is left to the Subcommand base
 * class.
 */
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Subcommands of Command.DEBUG, with ids running without gaps from 0 to 16 in field order.
    /// </summary>
    public class DEBUGSubcommand: Subcommand
    {
        /// <summary>
        /// Private so that the fields below are the only DEBUGSubcommand objects; all four
        /// arguments go straight to the Subcommand base constructor unchanged.
        /// </summary>
        private DEBUGSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }

        /// <summary>
        /// Each field passes its own identifier as the name string, so renaming a field does not
        /// rename the subcommand; the text has to be changed as well or the two will differ.
        /// </summary>
        public static readonly DEBUGSubcommand SHOW_TEXT = new DEBUGSubcommand( Command.DEBUG, 0, "SHOW_TEXT", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand SET_MASK = new DEBUGSubcommand( Command.DEBUG, 1, "SET_MASK", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand ENABLE = new DEBUGSubcommand( Command.DEBUG, 2, "ENABLE", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand DISABLE = new DEBUGSubcommand( Command.DEBUG, 3, "DISABLE", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand GET_SCREENID = new DEBUGSubcommand( Command.DEBUG, 4, "GET_SCREENID", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand SHOW_SCREEN = new DEBUGSubcommand( Command.DEBUG, 5, "SHOW_SCREEN", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand GET_STATUSBAR_ATTRIBUTES = new DEBUGSubcommand( Command.DEBUG, 6, "GET_STATUSBAR_ATTRIBUTES", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand SHUTDOWN = new DEBUGSubcommand( Command.DEBUG, 7, "SHUTDOWN", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand TESTDUMP = new DEBUGSubcommand( Command.DEBUG, 8, "TESTDUMP", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand GET_CALLER_ID = new DEBUGSubcommand( Command.DEBUG, 9, "GET_CALLER_ID", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand TEST_INFO = new DEBUGSubcommand( Command.DEBUG, 10, "TEST_INFO", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// The only DEBUG entry that lists Event alongside Read and Reply; every other entry in
        /// this class lists only Read and Reply, except the EEPROM write below.
        /// </summary>
        public static readonly DEBUGSubcommand GET_NFMI_DEBUG_INFO = new DEBUGSubcommand( Command.DEBUG, 11, "GET_NFMI_DEBUG_INFO", new[] { PacketType.Read, PacketType.Reply, PacketType.Event});
        public static readonly DEBUGSubcommand UPTIME = new DEBUGSubcommand( Command.DEBUG, 12, "UPTIME", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand RANDOM = new DEBUGSubcommand( Command.DEBUG, 13, "RANDOM", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DEBUGSubcommand BEARER = new DEBUGSubcommand( Command.DEBUG, 14, "BEARER", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Lists Write alone, unlike its read counterpart with id 16, which lists Read and Reply; a
        /// new id added to this class would be 17.
        /// </summary>
        public static readonly DEBUGSubcommand I2C_EXP_EEPROM_WRITE = new DEBUGSubcommand( Command.DEBUG, 15, "I2C_EXP_EEPROM_WRITE", new[] { PacketType.Write });
        public static readonly DEBUGSubcommand I2C_EXP_EEPROM_READ = new DEBUGSubcommand( Command.DEBUG, 16, "I2C_EXP_EEPROM_READ", new[] { PacketType.Read, PacketType.Reply });
    }

    /// <summary>
    /// No static fields are declared, so this type has no values at all; any code that enumerates
    /// or looks up INIT subcommands through this class will find nothing.
    /// </summary>
    public class INITSubcommand: Subcommand
    {
        /// <summary>
        /// Private like the others, so instances can only be added by declaring fields inside this
        /// class.
        /// </summary>
        private INITSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }
    }

    /// <summary>
    /// Subcommands of Command.IO, ids 0 to 4; the numbers overlap those of DEBUGSubcommand, which
    /// is why the Command is part of every entry.
    /// </summary>
    public class IOSubcommand: Subcommand
    {
        private IOSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }

        /// <summary>
        /// Lists Event, Write and Reply but not Read, the one IO entry whose set does not include
        /// Read.
        /// </summary>
        public static readonly IOSubcommand LED_SEQ = new IOSubcommand( Command.IO, 0, "LED_SEQ", new[] { PacketType.Event, PacketType.Write, PacketType.Reply });
        public static readonly IOSubcommand LED = new IOSubcommand( Command.IO, 1, "LED", new[] { PacketType.Read, PacketType.Reply });
        public static readonly IOSubcommand LED_INT = new IOSubcommand( Command.IO, 2, "LED_INT", new[] { PacketType.Read, PacketType.Reply });
        public static readonly IOSubcommand SET_PINS_TYPE = new IOSubcommand( Command.IO, 3, "SET_PINS_TYPE", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// The only IO entry that accepts Write in addition to the Read and Reply pair.
        /// </summary>
        public static readonly IOSubcommand PINS_VALUE = new IOSubcommand( Command.IO, 4, "PINS_VALUE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
    }

    /// <summary>
    /// Subcommands of Command.AUDIO_MODE, ids 0 to 7 in field order.
    /// </summary>
    public class AUDIO_MODESubcommand: Subcommand
    {
        private AUDIO_MODESubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }

        public static readonly AUDIO_MODESubcommand HANDSET = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 0, "HANDSET", new[] { PacketType.Read, PacketType.Reply });
        public static readonly AUDIO_MODESubcommand HEADSET = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 1, "HEADSET", new[] { PacketType.Read, PacketType.Reply });
        public static readonly AUDIO_MODESubcommand TX_GAIN_BLOCK = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 2, "TX_GAIN_BLOCK", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// new PacketType[1] is a one-element array whose single entry is the default value of
        /// PacketType, not a list of named packet types; PLAY_PROMPT below is built the same way.
        /// </summary>
        public static readonly AUDIO_MODESubcommand PLAY_TUNE = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 3, "PLAY_TUNE", new PacketType[1]);
        public static readonly AUDIO_MODESubcommand OPEN_AUDIO = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 4, "OPEN_AUDIO", new[] { PacketType.Read, PacketType.Reply });
        public static readonly AUDIO_MODESubcommand CLOSE_AUDIO = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 5, "CLOSE_AUDIO", new[] { PacketType.Read, PacketType.Reply });
        public static readonly AUDIO_MODESubcommand PLAY_PROMPT = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 6, "PLAY_PROMPT", new PacketType[1]);
        /// <summary>
        /// Lists Write only, while ids 0 to 5 in this class list Read and Reply.
        /// </summary>
        public static readonly AUDIO_MODESubcommand VOICE_TRIGGER_TEST = new AUDIO_MODESubcommand( Command.AUDIO_MODE, 7, "VOICE_TRIGGER_TEST", new[] { PacketType.Write });
    }

    /// <summary>
    /// Subcommands of Command.DSP, ids 0 to 6, all listing the Read and Reply pair.
    /// </summary>
    public class DSPSubcommand: Subcommand
    {
        private DSPSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }

        /// <summary>
        /// This DEBUG field belongs to DSPSubcommand and is separate from Command.DEBUG and from
        /// DEBUGSubcommand; the name string is therefore not unique across classes, and only the
        /// Command and id together tell them apart.
        /// </summary>
        public static readonly DSPSubcommand DEBUG = new DSPSubcommand( Command.DSP, 0, "DEBUG", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand DTMF_CALL = new DSPSubcommand( Command.DSP, 1, "DTMF_CALL", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand USB_DTMF_CALL = new DSPSubcommand( Command.DSP, 2, "USB_DTMF_CALL", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand EXPLOG = new DSPSubcommand( Command.DSP, 3, "EXPLOG", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand LINK_QUALITY = new DSPSubcommand( Command.DSP, 4, "LINK_QUALITY", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand PACKET_LOSS_CONCEALMENT = new DSPSubcommand( Command.DSP, 5, "PACKET_LOSS_CONCEALMENT", new[] { PacketType.Read, PacketType.Reply });
        public static readonly DSPSubcommand AUDIO_MUTE = new DSPSubcommand( Command.DSP, 6, "AUDIO_MUTE", new[] { PacketType.Read, PacketType.Reply });
    }

    /// <summary>
    /// Subcommands of Command.BT_PROD_TEST, the largest set here; ids start at 1 rather than 0, run
    /// to 16, then continue from 32 to 76 with nothing between, so 0 and 17 to 31 are unused in
    /// this class.
    /// </summary>
    public class BT_PROD_TESTSubcommand: Subcommand
    {
        /// <summary>
        /// Private like the other classes, so adding a value means adding a field here with an id
        /// not already used in this class.
        /// </summary>
        private BT_PROD_TESTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes) { }

        /// <summary>
        /// Ids in this class start at 1; no field uses 0.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand MICROPHONE_CALIBRATE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 1, "MICROPHONE_CALIBRATE", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand MICROPHONE_CONFIG = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 2, "MICROPHONE_CONFIG", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand DSP_DISABLE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 3, "DSP_DISABLE", new[] { PacketType.Write });
        /// <summary>
        /// Write together with Event; POWER_OFF, DSP_FEATURE_MODE and several later entries list
        /// the same pair.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand PAIRING_LIST_RESET = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 4, "PAIRING_LIST_RESET", new[] { PacketType.Write, PacketType.Event});
        public static readonly BT_PROD_TESTSubcommand POWER_OFF = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 5, "POWER_OFF", new[] { PacketType.Write, PacketType.Event});
        public static readonly BT_PROD_TESTSubcommand MIC_CALIB_END = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 6, "MIC_CALIB_END", new PacketType[1]);
        public static readonly BT_PROD_TESTSubcommand DSP_LOOPBACK = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 7, "DSP_LOOPBACK", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand TOUCHSENSOR_TEST = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 8, "TOUCHSENSOR_TEST", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand DSP_PARAMETER = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 9, "DSP_PARAMETER", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand SAVE_ADC_LOWER = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 10, "SAVE_ADC_LOWER", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand SAVE_ADC_UPPER = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 11, "SAVE_ADC_UPPER", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand FORCE_HEADSET = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 12, "FORCE_HEADSET", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand MAX_RX_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 13, "MAX_RX_GAIN", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand LOOP_RIGHT_TO_LEFT = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 14, "LOOP_RIGHT_TO_LEFT", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand LOOP_RIGHT_TO_RIGHT = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 15, "LOOP_RIGHT_TO_RIGHT", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand DSP_FEATURE_MODE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 16, "DSP_FEATURE_MODE", new[] { PacketType.Write, PacketType.Event});
        /// <summary>
        /// Ids jump from 16 to 32 here; every field from this one to the end of the class is
        /// numbered one above the previous field.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand AG_WBS_PRODTEST_ENABLE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 32, "AG_WBS_PRODTEST_ENABLE", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_ENABLE_I2C = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 33, "ANC_ENABLE_I2C", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_SET_MIC_START_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 34, "ANC_SET_MIC_START_GAIN", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_INCREASE_MIC_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 35, "ANC_INCREASE_MIC_GAIN", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_DECREASE_MIC_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 36, "ANC_DECREASE_MIC_GAIN", new[] { PacketType.Write });
        /// <summary>
        /// Lists Read, Reply and Write, the full trio used by several later entries such as
        /// SEQUENCE, ANC_REGISTERS, ABSOLUTE_GAIN and I2C.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand ANC_SET_GET_MIC_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 37, "ANC_SET_GET_MIC_GAIN", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_DISABLE_I2C = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 38, "ANC_DISABLE_I2C", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand BTEMP_STATUS = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 39, "BTEMP_STATUS", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand NFC = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 40, "NFC", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Lists Event before Write; the order inside the array varies between entries and whatever
        /// meaning it has is decided by the base class, not here.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand GNP_BT_PROD_PAIR = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 41, "GNP_BT_PROD_PAIR", new[] { PacketType.Event, PacketType.Write });
        /// <summary>
        /// Another one-element array holding only PacketType's default value, as with
        /// SYSTEM_FULL_RESUME, RSSI_VALUE, I2C_RESP, MIC_CALIB_END and
        /// DISABLE_SENSITIVITY_CORRECTIONS.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand SPEAKER_SETUP = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 42, "SPEAKER_SETUP", new PacketType[1]);
        public static readonly BT_PROD_TESTSubcommand LOOP_LEFT_TO_LEFT = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 43, "LOOP_LEFT_TO_LEFT", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand TONE_START = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 44, "TONE_START", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand TONE_STOP = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 45, "TONE_STOP", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand SYSTEM_FULL_RESUME = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 46, "SYSTEM_FULL_RESUME", new PacketType[1]);
        public static readonly BT_PROD_TESTSubcommand SEQUENCE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 47, "SEQUENCE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand LED = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 48, "LED", new[] { PacketType.Event, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ADD_PSEUDO_ENTRIES_EEPROM = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 49, "ADD_PSEUDO_ENTRIES_EEPROM", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand AUDIO_LOOP = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 50, "AUDIO_LOOP", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand GET_PLUG_MIC_DETECT = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 51, "GET_PLUG_MIC_DETECT", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand ANC_REGISTERS = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 52, "ANC_REGISTERS", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_SET_ON_OFF = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 53, "ANC_SET_ON_OFF", new[] { PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ABSOLUTE_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 54, "ABSOLUTE_GAIN", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand PROCESSOR_FW_VERSION = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 55, "PROCESSOR_FW_VERSION", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand I2C = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 56, "I2C", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_USE_CALIBRATION_METHOD = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 57, "ANC_USE_CALIBRATION_METHOD", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ANC_SET_SPEAKER_SENSITIVITY = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 58, "ANC_SET_SPEAKER_SENSITIVITY", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand RSSI_READ = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 59, "RSSI_READ", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand RSSI_VALUE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 60, "RSSI_VALUE", new PacketType[1]);
        /// <summary>
        /// Lists Write with Reply but not Read, a pairing no other entry in this class uses; the
        /// neighbouring I2C_RESP with id 62 holds only the default PacketType entry.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand I2C_REQ = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 61, "I2C_REQ", new[] { PacketType.Write, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand I2C_RESP = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 62, "I2C_RESP", new PacketType[1]);
        /// <summary>
        /// One of the entries whose packet types begin with Read, Reply, Write; SPK_POLARITY and
        /// later entries list the same three types starting with Write.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand BATTERY_SELECT = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 63, "BATTERY_SELECT", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand ENABLE_SENSITIVITY_CORRECTIONS = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 64, "ENABLE_SENSITIVITY_CORRECTIONS", new[] { PacketType.Event, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand DISABLE_SENSITIVITY_CORRECTIONS = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 65, "DISABLE_SENSITIVITY_CORRECTIONS", new PacketType[1]);
        public static readonly BT_PROD_TESTSubcommand PIO_BANK_1 = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 66, "PIO_BANK_1", new[] { PacketType.Event, PacketType.Write });
        /// <summary>
        /// The only entry in the file that lists all four packet types: Read, Reply, Event and
        /// Write.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand ANC_SET_MIC_FF_FB_SENSITIVITY = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 67, "ANC_SET_MIC_FF_FB_SENSITIVITY", new[] { PacketType.Read, PacketType.Reply, PacketType.Event, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand BLOCK_FIRMWARE_UPDATE = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 68, "BLOCK_FIRMWARE_UPDATE", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly BT_PROD_TESTSubcommand GET_LINK_QUALITY = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 69, "GET_LINK_QUALITY", new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Same three types as the Read, Reply, Write entries above but in the order Write, Read,
        /// Reply; ADC_GAIN, POLL_LINK_QUALITY and USB_MULTIMIC_RECORDING_CONTROL follow this order
        /// too.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand SPK_POLARITY = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 70, "SPK_POLARITY", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand ADC_GAIN = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 71, "ADC_GAIN", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand VERIFY_QUALCOMM_LICENSES = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 72, "VERIFY_QUALCOMM_LICENSES", new[] { PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand POLL_LINK_QUALITY = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 73, "POLL_LINK_QUALITY", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        public static readonly BT_PROD_TESTSubcommand USB_MULTIMIC_RECORDING_CONTROL = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 74, "USB_MULTIMIC_RECORDING_CONTROL", new[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Lists Write and Reply without Read, unlike the USB entry just above, which also lists
        /// Read.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand BT_MULTIMIC_RECORDING_CONTROL = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 75, "BT_MULTIMIC_RECORDING_CONTROL", new[] { PacketType.Write, PacketType.Reply });
        /// <summary>
        /// Highest id in this class; a new BT_PROD_TEST value added after it without reusing a gap
        /// would take 77.
        /// </summary>
        public static readonly BT_PROD_TESTSubcommand CDC_LOOPBACK = new BT_PROD_TESTSubcommand( Command.BT_PROD_TEST, 76, "CDC_LOOPBACK", new[] { PacketType.Write });
    }

}
