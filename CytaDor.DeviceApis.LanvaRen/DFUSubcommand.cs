/*
 * Defines the fixed set of subcommands under Command.DFU as shared static instances, each pairing
 * an id from 0x00 to 0x05 and a name string that matches the field name with the PacketType values
 * listed for it. Callers use these instances rather than building their own.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class DFUSubcommand : Subcommand
    {
        /// <summary>
        /// Private, so only this class's own code can create instances, and the six static fields
        /// below are all it creates; each argument is handed unchanged to the Subcommand
        /// constructor.
        /// </summary>
        private DFUSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly DFUSubcommand FIRMWARE_UPDATE_OVER_DFU = new DFUSubcommand(Command.DFU, 0x00, "FIRMWARE_UPDATE_OVER_DFU", new PacketType[] { PacketType.Write });
        public static readonly DFUSubcommand FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING = new DFUSubcommand(Command.DFU, 0x01, "FIRMWARE_UPDATE_OVER_HID_AND_SLAVE_UPDATING", new PacketType[] { PacketType.Write, PacketType.Event });
        public static readonly DFUSubcommand ATTACHED_DEVICES = new DFUSubcommand(Command.DFU, 0x02, "ATTACHED_DEVICES", new PacketType[] { PacketType.Write });
        public static readonly DFUSubcommand FIRMWARE_UPDATE_FROM_FILE = new DFUSubcommand(Command.DFU, 0x03, "FIRMWARE_UPDATE_FROM_FILE", new PacketType[] { PacketType.Write, PacketType.Reply });
        /// <summary>
        /// new PacketType[1] is not an empty list: it is one element holding PacketType's default
        /// value 0, whichever member that is.
        /// </summary>
        public static readonly DFUSubcommand SWAP_PARTITION = new DFUSubcommand(Command.DFU, 0x04, "SWAP_PARTITION", new PacketType[1]);
        public static readonly DFUSubcommand ACTIVE_PARTITION = new DFUSubcommand(Command.DFU, 0x05, "ACTIVE_PARTITION", new PacketType[] { PacketType.Read, PacketType.Reply });
    }
}
