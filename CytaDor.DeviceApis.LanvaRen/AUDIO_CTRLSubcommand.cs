/*
 * Defines the fixed set of Command.AUDIO_CTRL subcommands. Each one is a static instance that
 * gives the Subcommand base four things: its parent command, a numeric id, a name string and an
 * array of packet types. Ids run from 0 to 12 without gaps, and each name matches its field name.
 * CURRENT_SETUP is the only member that lists explicit packet types, Read and Reply.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class AUDIO_CTRLSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so code outside this class cannot create AUDIO_CTRL
        /// subcommands. The thirteen static fields below are the whole set, and callers use these
        /// instances.
        /// </summary>
        private AUDIO_CTRLSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// new PacketType[1] with no initializer is not an empty array. Its single slot holds the
        /// enum's default value, so the base receives a length-1 array. The same holds for every
        /// member from MODE (0) through BANDWIDTH (11).
        /// </summary>
        public static readonly AUDIO_CTRLSubcommand MODE = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 0, "MODE", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand STATUS = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 1, "STATUS", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand ROUTING = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 2, "ROUTING", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand MUTE = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 3, "MUTE", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand VOLUME = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 4, "VOLUME", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand PLAY_TUNE = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 5, "PLAY_TUNE", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand INPUT_TEST = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 6, "INPUT_TEST", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand OUTPUT_TEST = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 7, "OUTPUT_TEST", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand STOP_TUNE = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 8, "STOP_TUNE", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand TUNE_COMPLETED = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 9, "TUNE_COMPLETED", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand TX_MODE = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 10, "TX_MODE", new PacketType[1]);

        public static readonly AUDIO_CTRLSubcommand BANDWIDTH = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 11, "BANDWIDTH", new PacketType[1]);

        /// <summary>
        /// CURRENT_SETUP closes the sequence at id 12. The ids in this class are distinct, so the
        /// next unused AUDIO_CTRL id is 13.
        /// </summary>
        public static readonly AUDIO_CTRLSubcommand CURRENT_SETUP = new AUDIO_CTRLSubcommand(Command.AUDIO_CTRL, 12, "CURRENT_SETUP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
