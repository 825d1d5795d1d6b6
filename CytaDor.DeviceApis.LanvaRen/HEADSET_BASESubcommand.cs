/*
 * Defines the subcommands of Command.HEADSET_BASE as twelve static readonly objects with ids 0
 * through 11 and no gaps. They are created only through the private constructor, and the
 * Subcommand base stores their values.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class HEADSET_BASESubcommand : Subcommand {

        /// <summary>
        /// Only the initializers below call this, always passing Command.HEADSET_BASE.
        /// </summary>
        private HEADSET_BASESubcommand(Command command, int id, string name, PacketType[] supportedAttributes) : base(command, id, name, supportedAttributes)
        {}


        /// <summary>
        /// Every entry in this class passes new PacketType[1], a one-element array holding
        /// PacketType's default value, so none lists named packet types. Each name string repeats
        /// its field name.
        /// </summary>
        public static readonly HEADSET_BASESubcommand HSB_TAP = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 0, "HSB_TAP", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSB_PRESS = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 1, "HSB_PRESS", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSB_LPRESS = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 2, "HSB_LPRESS", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSB_DTAP = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 3, "HSB_DTAP", new PacketType[1]);
        /// <summary>
        /// Ids 4 to 11 use the HSBUTTONS prefix and follow the four HSB entries at 0 to 3. Nothing
        /// in this class rejects a repeated id, so a new entry needs the next free one.
        /// </summary>
        public static readonly HEADSET_BASESubcommand HSBUTTONS_TAP = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 4, "HSBUTTONS_TAP", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_PRESS = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 5, "HSBUTTONS_PRESS", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_LPRESS = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 6, "HSBUTTONS_LPRESS", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_DTAP = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 7, "HSBUTTONS_DTAP", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_DOWN = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 8, "HSBUTTONS_DOWN", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_LDOWN = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 9, "HSBUTTONS_LDOWN", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_XLDOWN = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 10, "HSBUTTONS_XLDOWN", new PacketType[1]);
        public static readonly HEADSET_BASESubcommand HSBUTTONS_XXLDOWN = new HEADSET_BASESubcommand(Command.HEADSET_BASE, 11, "HSBUTTONS_XXLDOWN", new PacketType[1]);
        
    }
    
}
