/*
 * Defines the fixed set of subcommands under the IDENT command. Each static field pairs
 * Command.IDENT with a one-byte id, the field's own name as text, and the packet types that
 * subcommand accepts. The private constructor means code outside this class cannot create further
 * instances, so these fields are the values callers use. The Subcommand base compares instances by
 * id and command, and its Supports method checks a packet type against the stored list. Every list
 * here contains Read and Reply; only CON_HEADSET_NAME adds Event and only BLUETOOTH_NAME adds
 * Write.
 */
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Equality and hashing come from Subcommand, which looks only at Id and Command. All fields
    /// here share Command.IDENT, so two of them are equal exactly when their ids match, whatever
    /// their names or packet-type lists.
    /// </summary>
    public class IDENTSubcommand : Subcommand
    {
        /// <summary>
        /// Ids start at 0x00 and mostly rise by one per field. The name string comes from nameof,
        /// so renaming a field also changes the name its instance carries.
        /// </summary>
        public static readonly IDENTSubcommand NAME = new IDENTSubcommand(Command.IDENT, 0x00, nameof(NAME), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand ID = new IDENTSubcommand(Command.IDENT, 0x01, nameof(ID), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand TYPE = new IDENTSubcommand(Command.IDENT, 0x02, nameof(TYPE), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand VERSION = new IDENTSubcommand(Command.IDENT, 0x03, nameof(VERSION), new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// Event is listed only here, so Supports(PacketType.Event) is true for CON_HEADSET_NAME
        /// and false for every other subcommand in this class.
        /// </summary>
        public static readonly IDENTSubcommand CON_HEADSET_NAME = new IDENTSubcommand(Command.IDENT, 0x04, nameof(CON_HEADSET_NAME), new[] { PacketType.Read, PacketType.Reply, PacketType.Event });
        public static readonly IDENTSubcommand CON_HEADSET_ADDR = new IDENTSubcommand(Command.IDENT, 0x05, nameof(CON_HEADSET_ADDR), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand LANGUAGE_PACK_VERSION = new IDENTSubcommand(Command.IDENT, 0x06, nameof(LANGUAGE_PACK_VERSION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand LANGUAGE_PACK_REGION = new IDENTSubcommand(Command.IDENT, 0x07, nameof(LANGUAGE_PACK_REGION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AVAILABLE_LANGUAGES = new IDENTSubcommand(Command.IDENT, 0x08, nameof(AVAILABLE_LANGUAGES), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand GRAPHICS_VERSION = new IDENTSubcommand(Command.IDENT, 0x09, nameof(GRAPHICS_VERSION), new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// No subcommand here uses id 0x0A; AVAILABLE_EHOOKS at 0x0B directly follows
        /// GRAPHICS_VERSION at 0x09. A lookup by id 0x0A finds none of these fields.
        /// </summary>
        public static readonly IDENTSubcommand AVAILABLE_EHOOKS = new IDENTSubcommand(Command.IDENT, 0x0B, nameof(AVAILABLE_EHOOKS), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand REMOTE_NAME = new IDENTSubcommand(Command.IDENT, 0x0C, nameof(REMOTE_NAME), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand CALL_MANAGER_VERSION = new IDENTSubcommand(Command.IDENT, 0x0D, nameof(CALL_MANAGER_VERSION), new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// VERSION1 has id 0x0E while VERSION has 0x03. Because equality goes by id, the two are
        /// never equal, even though their names are alike.
        /// </summary>
        public static readonly IDENTSubcommand VERSION1 = new IDENTSubcommand(Command.IDENT, 0x0E, nameof(VERSION1), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AUTO_EHOOK = new IDENTSubcommand(Command.IDENT, 0x0F, nameof(AUTO_EHOOK), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AVAILABLE_SOFTPHONES = new IDENTSubcommand(Command.IDENT, 0x10, nameof(AVAILABLE_SOFTPHONES), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand PID = new IDENTSubcommand(Command.IDENT, 0x11, nameof(PID), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand VERSION_REQ = new IDENTSubcommand(Command.IDENT, 0x12, nameof(VERSION_REQ), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand DFU_PID = new IDENTSubcommand(Command.IDENT, 0x13, nameof(DFU_PID), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand FWU_PROTOCOL = new IDENTSubcommand(Command.IDENT, 0x14, nameof(FWU_PROTOCOL), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AUDIO_NAME = new IDENTSubcommand(Command.IDENT, 0x15, nameof(AUDIO_NAME), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand BUILD_INFO = new IDENTSubcommand(Command.IDENT, 0x16, nameof(BUILD_INFO), new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// BLUETOOTH_NAME is the only field here whose list includes Write. For example,
        /// Supports(PacketType.Write) returns true here but false for REMOTE_NAME at 0x0C.
        /// </summary>
        public static readonly IDENTSubcommand BLUETOOTH_NAME = new IDENTSubcommand(Command.IDENT, 0x17, nameof(BLUETOOTH_NAME), new[] { PacketType.Read, PacketType.Reply, PacketType.Write });
        public static readonly IDENTSubcommand SUPPORTED_HEADSET_COUNT = new IDENTSubcommand(Command.IDENT, 0x18, nameof(SUPPORTED_HEADSET_COUNT), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand SUPPORTED_HEADSET_NAME = new IDENTSubcommand(Command.IDENT, 0x19, nameof(SUPPORTED_HEADSET_NAME), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AVAILABLE_RINGTONES = new IDENTSubcommand(Command.IDENT, 0x1A, nameof(AVAILABLE_RINGTONES), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand RINGTONE = new IDENTSubcommand(Command.IDENT, 0x1B, nameof(RINGTONE), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand REMOTE_NAME_UPDATE = new IDENTSubcommand(Command.IDENT, 0x1C, nameof(REMOTE_NAME_UPDATE), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand LANGUAGE_CONFIGURED_AND_USED = new IDENTSubcommand(Command.IDENT, 0x1D, nameof(LANGUAGE_CONFIGURED_AND_USED), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand ATTACHED_HP_EHOOK = new IDENTSubcommand(Command.IDENT, 0x1E, nameof(ATTACHED_HP_EHOOK), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AUTO_PERMUTATION = new IDENTSubcommand(Command.IDENT, 0x1F, nameof(AUTO_PERMUTATION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand FWU_VERSION = new IDENTSubcommand(Command.IDENT, 0x20, nameof(FWU_VERSION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand TUNES_PACK_VERSION = new IDENTSubcommand(Command.IDENT, 0x21, nameof(TUNES_PACK_VERSION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand TUNES_PACK_REGION = new IDENTSubcommand(Command.IDENT, 0x22, nameof(TUNES_PACK_REGION), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand AVAILABLE_TUNES_LANGUAGES = new IDENTSubcommand(Command.IDENT, 0x23, nameof(AVAILABLE_TUNES_LANGUAGES), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand TUNES_LANGUAGE_CONFIGURED_AND_USED = new IDENTSubcommand(Command.IDENT, 0x24, nameof(TUNES_LANGUAGE_CONFIGURED_AND_USED), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand DECT_MODEL = new IDENTSubcommand(Command.IDENT, 0x25, nameof(DECT_MODEL), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand USB_OS = new IDENTSubcommand(Command.IDENT, 0x26, nameof(USB_OS), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand PRIM_HS_TYPE = new IDENTSubcommand(Command.IDENT, 0x27, nameof(PRIM_HS_TYPE), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand EXT_SN = new IDENTSubcommand(Command.IDENT, 0x28, nameof(EXT_SN), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand USB_HOST_ID = new IDENTSubcommand(Command.IDENT, 0x29, nameof(USB_HOST_ID), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand ETHERNET_IPV4 = new IDENTSubcommand(Command.IDENT, 0x2A, nameof(ETHERNET_IPV4), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand WLAN_IPV4 = new IDENTSubcommand(Command.IDENT, 0x2B, nameof(WLAN_IPV4), new[] { PacketType.Read, PacketType.Reply });
        public static readonly IDENTSubcommand SKU_ID = new IDENTSubcommand(Command.IDENT, 0x2C, nameof(SKU_ID), new[] { PacketType.Read, PacketType.Reply });
        /// <summary>
        /// TARGET_BUILD_INFO at 0x2D has the highest id in the set. A new subcommand needs an id
        /// not used above. If it reused one, for example 0x2D, it would compare equal to
        /// TARGET_BUILD_INFO and get the same hash code, since both depend only on Command and Id.
        /// </summary>
        public static readonly IDENTSubcommand TARGET_BUILD_INFO = new IDENTSubcommand(Command.IDENT, 0x2D, nameof(TARGET_BUILD_INFO), new[] { PacketType.Read, PacketType.Reply });

        /// <summary>
        /// Forwards everything to Subcommand. Subcommand keeps the given array reference, and
        /// Supports runs Contains over it, so the membership check scans at most the two or three
        /// types each field lists. Since the constructor is private, new IDENT subcommands are
        /// added as new static fields in this class.
        /// </summary>
        private IDENTSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }
    }
}
