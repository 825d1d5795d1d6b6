namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// CONFIG_EXT subcommands.
    /// </summary>
    public class CONFIG_EXTSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so these three fields are the whole CONFIG_EXT set. Ids
        /// start at 0x01, not 0x00. All three accept Read, Reply and Write.
        /// </summary>
        private CONFIG_EXTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The VOICE CONTROL SETTINGS ENT 1 subcommand.
        /// </summary>
        public static readonly CONFIG_EXTSubcommand VOICE_CONTROL_SETTINGS_ENT_1 = new CONFIG_EXTSubcommand(Command.CONFIG_EXT, 0x01, "VOICE_CONTROL_SETTINGS_ENT_1", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The HEADSET CONFIGURATIONS ENT 2 subcommand.
        /// </summary>
        public static readonly CONFIG_EXTSubcommand HEADSET_CONFIGURATIONS_ENT_2 = new CONFIG_EXTSubcommand(Command.CONFIG_EXT, 0x02, "HEADSET_CONFIGURATIONS_ENT_2", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });

        /// <summary>
        /// The PERFORM CONFIGURATIONS ENT 3 subcommand.
        /// </summary>
        public static readonly CONFIG_EXTSubcommand PERFORM_CONFIGURATIONS_ENT_3 = new CONFIG_EXTSubcommand(Command.CONFIG_EXT, 0x03, "PERFORM_CONFIGURATIONS_ENT_3", new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
    }
}
