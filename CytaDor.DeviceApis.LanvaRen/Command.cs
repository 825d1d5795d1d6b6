/*
 * Defines the protocol command groups as named ids, each tied to the enumeration type that lists
 * its subcommands. It resolves the command and subcommand bytes of a packet header to instances.
 * Lookups never fail: an unlisted command id yields an UnknownCommand, and an unlisted subcommand
 * id yields an UnknownSubcommand bound to its command. As with addresses, identity is the id
 * alone.
 */
using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    public partial class Command : ModelBase.Enumeration, IEquatable<Command>
    {
        /// <summary>
        /// subcommandType is the enumeration type that GetSubcommand searches. It is stored as
        /// given and not checked here.
        /// </summary>
        public Command(int id, string name, string description, Type subcommandType) : base(id, name)
        {
            SubcommandType = subcommandType;
            Description = description;
        }

        /// <summary>
        /// Takes a byte, so only ids 0 to 255 can be looked up; the fallback is built anew on each
        /// call.
        /// </summary>
        public static Command Get(byte id) => Find<Command>(id).SomeOr(() => new UnknownCommand(id));

        public Type SubcommandType { get; }

        public string Description { get; }

        /// <summary>
        /// Searches the enumeration of SubcommandType for the id and casts the match to Subcommand.
        /// A miss gives an UnknownSubcommand that keeps this command, so the packet still knows its
        /// group. Being virtual, a subclass can resolve subcommands its own way.
        /// </summary>
        public virtual Subcommand GetSubcommand(int subcommandId) =>
            Find(SubcommandType, subcommandId).Cast<Subcommand>().SomeOr(() => new UnknownSubcommand(this, subcommandId));

        public static readonly Command IDENT = new Command(2, nameof(IDENT),
            "Identification command to read device identification parameters", typeof(IDENTSubcommand));
        public static readonly Command FILE = new Command(3, nameof(FILE),
            "Configuration command to read/write device configuration parameters", typeof(FILESubcommand));
        public static readonly Command DFU = new Command(7, nameof(DFU),
            "A write of this command will cause the device to enter software upgrade mode", typeof(DFUSubcommand));
        public static readonly Command DEVICE = new Command(13, nameof(DEVICE), "Device commands.",
            typeof(DEVICESubcommand));
        public static readonly Command FWU = new Command(15, nameof(FWU), "Commands handeled in FWU",
            typeof(FWUSubcommand));
        public static readonly Command STATUS = new Command(18, nameof(STATUS), "Status commands.",
            typeof(STATUSSubcommand));
        public static readonly Command CONFIG = new Command(19, nameof(CONFIG),
            "Configuration command to read or write device configuration parameters", typeof(CONFIGSubcommand));
        public static readonly Command MMI = new Command(26, nameof(MMI),
            "Man Machine Interface has the following commands.", typeof(MMISubcommand));
        public static readonly Command LOG = new Command(35, nameof(LOG),
            "The GN protocol LOG command group is used for logging device data on an external system.",
            typeof(LOGSubcommand));
        public static readonly Command REMOTE_MMI = new Command(36, nameof(REMOTE_MMI),
            "GNP Remote MMI - Host controlled MMI stored in non persistent memory, supporting 3rd party App " +
            "interaction.", typeof(REMOTE_MMISubcommand));
        public static readonly Command MSTEAMS = new Command(37, nameof(MSTEAMS),
            "ASP message query command to read/write Teams device status", typeof(MSTEAMSSubcommand));
        public static readonly Command VIDEO = new Command(38, nameof(VIDEO), "Video commands.",
            typeof(VIDEOSubcommand));
        public static readonly Command CONFIG_EXT = new Command(41, nameof(CONFIG_EXT),
            "Configuration command to read or write device configuration parameters. " +
            "Continuation of the CONFIG command.", typeof(CONFIG_EXTSubcommand));
        public static readonly Command ECHO = new Command(252, nameof(ECHO), @"
 * The GN protocol echo command has no subcommands.@n@n
 * READ must echo all data back in a REPLY@n
 * WRITE must be ACKed@n
 * EVENT must be accepted without any subcommand@n
    ", typeof(ECHOSubcommand));
        public static readonly Command NACK = new Command(254, nameof(NACK), @"
 * ACK and NACK are the only legal replies to a WRITE cmd@n
 * Only WRITE cmds may result in ACK replies@n
 * NACK may be return only as a result of either a READ or a WRITE
    ", typeof(NACKSubcommand));
        public static readonly Command ACK = new Command(255, nameof(ACK), @"
 * ACK and NACK are the only legal replies to a WRITE cmd@n
 * Only WRITE cmds may result in ACK replies.@n
 * The GN protocol acknowledge command has no subcommands.
    ", typeof(ACKSubcommand));

        /// <summary>
        /// Reference checks go through object so they do not call back into this operator; two
        /// nulls are equal.
        /// </summary>
        public static bool operator ==(Command a, Command b)
        {
            if ((object)a != null)
            {
                return a.Equals(b);
            }
            return (object)b == null;
        }

        public static bool operator !=(Command a, Command b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Command);
        }

        /// <summary>
        /// Compares Id only, so an UnknownCommand or any other Command with the same id counts as
        /// equal whatever its name, description or subcommand type.
        /// </summary>
        public bool Equals(Command other)
        {
            return (object)other != null && Id == other.Id;
        }

        public override int GetHashCode()
        {
            // Uses Id only, in step with Equals.
            return unchecked(1460282102 * -1521134295) + Id.GetHashCode();
        }
    }
}
