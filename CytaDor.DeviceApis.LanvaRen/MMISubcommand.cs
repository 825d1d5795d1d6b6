namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// MMI subcommands.
    /// </summary>
    public class MMISubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so the static fields below are the only MMISubcommand
        /// instances. Each is tied to Command.MMI with a fixed id and the packet kinds it accepts.
        /// </summary>
        private MMISubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// Get Focus. Write Only.
        /// </summary>
        public static readonly MMISubcommand GET_FOCUS = new MMISubcommand(Command.MMI, 0x00, "GET_FOCUS",
            new[] { PacketType.Write });

        /// <summary>
        /// Button event.
        /// </summary>
        public static readonly MMISubcommand BUTTON_EVENT = new MMISubcommand(Command.MMI, 0x02, "BUTTON_EVENT",
            new[] { PacketType.Event, PacketType.Write });

        /// <summary>
        /// Button taps event.
        /// </summary>
        public static readonly MMISubcommand BUTTONS_TAP = new MMISubcommand(Command.MMI, 0x21, "BUTTONS_TAP",
            new PacketType[1]);
    }
}
