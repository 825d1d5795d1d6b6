/*
 * Adds 24 commands to Command as public static readonly instances. Each is built from a numeric
 * id, its own field name, a one-line description and the class that lists its subcommands. The
 * subcommand type ties each command to its catalogue, so code holding a Command can reach the
 * class that names its subcommand ids. Ids here run from 1 to 32 with gaps, and no two fields in
 * this list share one.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// The commands that the subcommand catalogues name beside those in the other half. Their wire
    /// ids are not in the code: each was given a distinct free id here (listed in the README).
    /// </summary>
    public partial class Command
    {
        /// <summary>
        /// Arguments go id, name, description, subcommand type. Because nameof supplies the name,
        /// renaming a field also renames the command it stands for.
        /// </summary>
        public static readonly Command DEBUG = new Command(1, nameof(DEBUG), "Debug commands.", typeof(DEBUGSubcommand));
        /// <summary>
        /// Ids 2 and 3 are not used here. A new entry needs an id that no other Command field
        /// holds, so that each id names one command.
        /// </summary>
        public static readonly Command IO = new Command(4, nameof(IO), "Input/output commands (LEDs and ports).", typeof(IOSubcommand));
        public static readonly Command AUDIO_MODE = new Command(5, nameof(AUDIO_MODE), "Audio mode commands.", typeof(AUDIO_MODESubcommand));
        public static readonly Command DSP = new Command(6, nameof(DSP), "DSP commands.", typeof(DSPSubcommand));
        public static readonly Command HWTEST = new Command(8, nameof(HWTEST), "Hardware test commands.", typeof(HWTESTSubcommand));
        public static readonly Command EHS = new Command(9, nameof(EHS), "Electronic hook switch commands.", typeof(EHSSubcommand));
        public static readonly Command BT_PROD_TEST = new Command(10, nameof(BT_PROD_TEST), "Bluetooth production test commands.", typeof(BT_PROD_TESTSubcommand));
        public static readonly Command AT = new Command(11, nameof(AT), "AT commands.", typeof(ATSubcommand));
        public static readonly Command CC = new Command(12, nameof(CC), "Call control commands.", typeof(CCSubcommand));
        /// <summary>
        /// HSU takes 14, skipping 13. As with every entry, its subcommand class is the field name
        /// followed by Subcommand.
        /// </summary>
        public static readonly Command HSU = new Command(14, nameof(HSU), "Headset unit commands.", typeof(HSUSubcommand));
        public static readonly Command HEADSET_BASE = new Command(16, nameof(HEADSET_BASE), "Headset base commands.", typeof(HEADSET_BASESubcommand));
        public static readonly Command DECT_TEST = new Command(17, nameof(DECT_TEST), "DECT test commands.", typeof(DECT_TESTSubcommand));
        public static readonly Command FLASH = new Command(20, nameof(FLASH), "Flash commands.", typeof(FLASHSubcommand));
        public static readonly Command USB = new Command(21, nameof(USB), "USB commands.", typeof(USBSubcommand));
        public static readonly Command AUDIO_CTRL = new Command(22, nameof(AUDIO_CTRL), "Audio control commands.", typeof(AUDIO_CTRLSubcommand));
        public static readonly Command AVRCP = new Command(23, nameof(AVRCP), "AVRCP commands.", typeof(AVRCPSubcommand));
        public static readonly Command PBAP = new Command(24, nameof(PBAP), "Phone book access commands.", typeof(PBAPSubcommand));
        public static readonly Command SYSMON = new Command(25, nameof(SYSMON), "System monitor commands.", typeof(SYSMONSubcommand));
        /// <summary>
        /// COOKIE takes 27, skipping 26. From here the ids run without gaps to the end of the list.
        /// </summary>
        public static readonly Command COOKIE = new Command(27, nameof(COOKIE), "Cookie commands.", typeof(COOKIESubcommand));
        public static readonly Command TRANSPARENT = new Command(28, nameof(TRANSPARENT), "Transparent data commands.", typeof(TRANSPARENTSubcommand));
        public static readonly Command HP_SETUP = new Command(29, nameof(HP_SETUP), "HP setup commands.", typeof(HP_SETUPSubcommand));
        public static readonly Command AUTOMATED_TEST = new Command(30, nameof(AUTOMATED_TEST), "Automated test commands.", typeof(AUTOMATED_TESTSubcommand));
        public static readonly Command BODY_MONITOR = new Command(31, nameof(BODY_MONITOR), "Body monitor commands.", typeof(BODY_MONITORSubcommand));
        /// <summary>
        /// MEETING_ROOM holds 32, the highest id among these entries.
        /// </summary>
        public static readonly Command MEETING_ROOM = new Command(32, nameof(MEETING_ROOM), "Meeting room commands.", typeof(MEETING_ROOMSubcommand));
    }
}
