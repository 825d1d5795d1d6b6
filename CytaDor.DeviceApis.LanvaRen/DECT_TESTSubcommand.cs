/*
 * Enumerates the subcommands of Command.DECT_TEST as static readonly DECT_TESTSubcommand objects
 * with ids 0 through 24 and no gaps. Unlike the other subcommand classes here, the packet-type
 * arrays vary from entry to entry, mixing Read, Reply, Write and Event, so each entry states which
 * kinds of packet it goes with. The private constructor keeps these fields as the only instances,
 * and the Subcommand base stores all the values.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class DECT_TESTSubcommand : Subcommand {

        /// <summary>
        /// Called only by the field initializers below, each time with Command.DECT_TEST.
        /// </summary>
        private DECT_TESTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {}


        /// <summary>
        /// SET_EAI lists Read, Reply and Write. Entries that leave out Write, such as
        /// SET_REGISTRATION, give only Read and Reply.
        /// </summary>
        public static readonly DECT_TESTSubcommand SET_EAI = new DECT_TESTSubcommand(Command.DECT_TEST, 0, "SET_EAI", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        /// <summary>
        /// SET_USB is the only entry here that lists Write alone, with no Read or Reply.
        /// </summary>
        public static readonly DECT_TESTSubcommand SET_USB = new DECT_TESTSubcommand(Command.DECT_TEST, 1, "SET_USB", new PacketType[] { PacketType.Write });
        public static readonly DECT_TESTSubcommand SET_REGISTRATION = new DECT_TESTSubcommand(Command.DECT_TEST, 2, "SET_REGISTRATION", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// PRODUCTION adds Event to Read and Reply and is the first entry in this class to include
        /// Event.
        /// </summary>
        public static readonly DECT_TESTSubcommand PRODUCTION = new DECT_TESTSubcommand(Command.DECT_TEST, 3, "PRODUCTION", new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand SETUP_MODE = new DECT_TESTSubcommand(Command.DECT_TEST, 4, "SETUP_MODE", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand GET_TESTDUMP = new DECT_TESTSubcommand(Command.DECT_TEST, 5, "GET_TESTDUMP", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DECT_TESTSubcommand EEPROM = new DECT_TESTSubcommand(Command.DECT_TEST, 6, "EEPROM", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DECT_TESTSubcommand ENABLE_GAINDETECT = new DECT_TESTSubcommand(Command.DECT_TEST, 7, "ENABLE_GAINDETECT", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand READ_GAIN = new DECT_TESTSubcommand(Command.DECT_TEST, 8, "READ_GAIN", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand DISABLE_GAINDETECT = new DECT_TESTSubcommand(Command.DECT_TEST, 9, "DISABLE_GAINDETECT", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand EHOOK = new DECT_TESTSubcommand(Command.DECT_TEST, 10, "EHOOK", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand ENROLL = new DECT_TESTSubcommand(Command.DECT_TEST, 11, "ENROLL", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand SINUS_USBINPUT = new DECT_TESTSubcommand(Command.DECT_TEST, 12, "SINUS_USBINPUT", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand READ_RAM = new DECT_TESTSubcommand(Command.DECT_TEST, 13, "READ_RAM", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand TBR22 = new DECT_TESTSubcommand(Command.DECT_TEST, 14, "TBR22", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        /// <summary>
        /// START_AUTHENTICATION is the only entry in this class that passes new PacketType[1], a
        /// one-element array holding PacketType's default value, instead of named packet types.
        /// </summary>
        public static readonly DECT_TESTSubcommand START_AUTHENTICATION = new DECT_TESTSubcommand(Command.DECT_TEST, 15, "START_AUTHENTICATION", new PacketType[1]);
        /// <summary>
        /// This FLASH has id 16 under DECT_TEST, while CCSubcommand has its own FLASH with id 3.
        /// They are separate objects tied to different commands.
        /// </summary>
        public static readonly DECT_TESTSubcommand FLASH = new DECT_TESTSubcommand(Command.DECT_TEST, 16, "FLASH", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand MODULATION = new DECT_TESTSubcommand(Command.DECT_TEST, 17, "MODULATION", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DECT_TESTSubcommand ENCRYPTION_LEVEL = new DECT_TESTSubcommand(Command.DECT_TEST, 18, "ENCRYPTION_LEVEL", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DECT_TESTSubcommand AUDIO_ROUTING_STATUS = new DECT_TESTSubcommand(Command.DECT_TEST, 19, "AUDIO_ROUTING_STATUS", new PacketType[] { PacketType.Read, PacketType.Reply });
        public static readonly DECT_TESTSubcommand AUDIO_STATUS_MONITOR = new DECT_TESTSubcommand(Command.DECT_TEST, 20, "AUDIO_STATUS_MONITOR", new PacketType[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// AUDIO_RECORDING lists Event and Write but neither Read nor Reply.
        /// </summary>
        public static readonly DECT_TESTSubcommand AUDIO_RECORDING = new DECT_TESTSubcommand(Command.DECT_TEST, 21, "AUDIO_RECORDING", new PacketType[] { PacketType.Event, PacketType.Write });
        /// <summary>
        /// PROCESS_CONTROL holds the same set as SET_EAI, and LDS below holds the same set as
        /// RESET_DEVICE_NO_INIT_RAM. In both cases only the order of the types in the array
        /// differs.
        /// </summary>
        public static readonly DECT_TESTSubcommand PROCESS_CONTROL = new DECT_TESTSubcommand(Command.DECT_TEST, 22, "PROCESS_CONTROL", new PacketType[] { PacketType.Write, PacketType.Read, PacketType.Reply });
        /// <summary>
        /// RESET_DEVICE_NO_INIT_RAM and LDS below are the only entries that list all four packet
        /// types.
        /// </summary>
        public static readonly DECT_TESTSubcommand RESET_DEVICE_NO_INIT_RAM = new DECT_TESTSubcommand(Command.DECT_TEST, 23, "RESET_DEVICE_NO_INIT_RAM", new PacketType[] { PacketType.Event, PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly DECT_TESTSubcommand LDS = new DECT_TESTSubcommand(Command.DECT_TEST, 24, "LDS", new PacketType[] { PacketType.Read, PacketType.Reply, PacketType.Write, PacketType.Event });
        
    }
    
}
