/*
 * Defines the eighteen Command.USB subcommands as static instances, with ids 0 through 17 in
 * declaration order and no gaps. Each hands the Subcommand base its parent command, its id, a name
 * equal to its field name, and an array of packet types. Most members list Read and Reply.
 * START_MODE lists only Write, and OS_DETECTED lists Event and Reply instead.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class USBSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so outside code cannot create USB subcommands, and the
        /// eighteen fields are the full set.
        /// </summary>
        private USBSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// START_MODE (id 0) is the only USB member that declares Write alone. START_REPLY, at id
        /// 15, is a separate member with Read and Reply.
        /// </summary>
        public static readonly USBSubcommand START_MODE = new USBSubcommand(Command.USB, 0, "START_MODE", new PacketType[1] { PacketType.Write });

        public static readonly USBSubcommand PLUGGED = new USBSubcommand(Command.USB, 1, "PLUGGED", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand UNPLUGGED = new USBSubcommand(Command.USB, 2, "UNPLUGGED", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand FEATURE = new USBSubcommand(Command.USB, 3, "FEATURE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand MODECHANGE = new USBSubcommand(Command.USB, 4, "MODECHANGE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand CHANGE_TO_NORMAL = new USBSubcommand(Command.USB, 5, "CHANGE_TO_NORMAL", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand RESTART_REQUEST = new USBSubcommand(Command.USB, 6, "RESTART_REQUEST", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand AUDIO_INDICATION = new USBSubcommand(Command.USB, 7, "AUDIO_INDICATION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// MUTE_INDICATION (8) and SPEAKER_MUTE_INDICATION (16) are distinct members with ids eight
        /// apart. Likewise, MIC_VOL_INDICATION is 9 and SPEAKER_VOL_INDICATION is 12.
        /// </summary>
        public static readonly USBSubcommand MUTE_INDICATION = new USBSubcommand(Command.USB, 8, "MUTE_INDICATION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand MIC_VOL_INDICATION = new USBSubcommand(Command.USB, 9, "MIC_VOL_INDICATION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// SUSPENDED (10) and WAKEUP (11) take adjacent ids and share Read and Reply as their
        /// packet types.
        /// </summary>
        public static readonly USBSubcommand SUSPENDED = new USBSubcommand(Command.USB, 10, "SUSPENDED", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand WAKEUP = new USBSubcommand(Command.USB, 11, "WAKEUP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand SPEAKER_VOL_INDICATION = new USBSubcommand(Command.USB, 12, "SPEAKER_VOL_INDICATION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// OS_DETECTED (13) puts Event first and keeps Reply. That makes it the only USB member
        /// whose array includes Event and leaves out Read.
        /// </summary>
        public static readonly USBSubcommand OS_DETECTED = new USBSubcommand(Command.USB, 13, "OS_DETECTED", new PacketType[2]
        {
            PacketType.Event,
            PacketType.Reply
        });

        public static readonly USBSubcommand HID_FRAME = new USBSubcommand(Command.USB, 14, "HID_FRAME", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand START_REPLY = new USBSubcommand(Command.USB, 15, "START_REPLY", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly USBSubcommand SPEAKER_MUTE_INDICATION = new USBSubcommand(Command.USB, 16, "SPEAKER_MUTE_INDICATION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// START_PANIC_IND closes the list at id 17, so the next unused USB id is 18.
        /// </summary>
        public static readonly USBSubcommand START_PANIC_IND = new USBSubcommand(Command.USB, 17, "START_PANIC_IND", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
