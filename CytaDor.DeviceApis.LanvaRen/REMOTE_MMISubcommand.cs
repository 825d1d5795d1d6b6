namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// REMOTE_MMI Subcommands.
    /// </summary>
    public class REMOTE_MMISubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so only the fields below exist. Ids run from 0x00 to 0x0B
        /// with no gaps. The GET/RELEASE pairs for app id, focus and LED focus use separate ids.
        /// Only GET_APP_ID, FEATURE_STATUS and FEATURE_LED_STATUS list Read and Reply; the other
        /// named entries list Write alone.
        /// </summary>
        private REMOTE_MMISubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        ///  The GET APP ID subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand GET_APP_ID = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x00, "GET_APP_ID", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The RELEASE APP ID subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand RELEASE_APP_ID = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x01, "RELEASE_APP_ID", new[] { PacketType.Write });

        /// <summary>
        /// The GET FOCUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand GET_FOCUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x02, "GET_FOCUS", new[] { PacketType.Write });

        /// <summary>
        /// The RELEASE FOCUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand RELEASE_FOCUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x03, "RELEASE_FOCUS", new[] { PacketType.Write });

        /// <summary>
        /// The BUTTON EVENT subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand BUTTON_EVENT = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x04, "BUTTON_EVENT", new PacketType[1]);

        /// <summary>
        /// The BUTTON EVENT UNSOLICITED subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand BUTTON_EVENT_UNSOLICITED = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x05, "BUTTON_EVENT_UNSOLICITED", new PacketType[1]);

        /// <summary>
        /// The SET BUTTON LED subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand SET_BUTTON_LED = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x06, "SET_BUTTON_LED", new[] { PacketType.Write });

        /// <summary>
        /// The FEATURE STATUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand FEATURE_STATUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x07, "FEATURE_STATUS", new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// The GET LED FOCUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand GET_LED_FOCUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x08, "GET_LED_FOCUS", new[] { PacketType.Write });

        /// <summary>
        /// The RELEASE LED FOCUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand RELEASE_LED_FOCUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x09, "RELEASE_LED_FOCUS", new[] { PacketType.Write });

        /// <summary>
        /// The SET LED subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand SET_LED = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x0A, "SET_LED", new[] { PacketType.Write });

        /// <summary>
        /// The FEATURE LED STATUS subcommand.
        /// </summary>
        public static readonly REMOTE_MMISubcommand FEATURE_LED_STATUS = new REMOTE_MMISubcommand(Command.REMOTE_MMI, 0x0B, "FEATURE_LED_STATUS", new[] { PacketType.Read, PacketType.Reply });
    }
}
