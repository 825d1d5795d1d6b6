/*
 * Defines the nine Command.BODY_MONITOR subcommands as static instances. They give the Subcommand
 * base the parent command, ids 0 through 8 in declaration order, a name, and the packet types Read
 * and Reply for every member. Names match field names exactly, including the lowercase read at id
 * 5.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class BODY_MONITORSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so outside code cannot add subcommands, and the nine fields
        /// are the full set.
        /// </summary>
        private BODY_MONITORSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly BODY_MONITORSubcommand START = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 0, "START", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand STOP = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 1, "STOP", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand CONFIG = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 2, "CONFIG", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand ACTIVE = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 3, "ACTIVE", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand DATA = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 4, "DATA", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// The name passed here is the lowercase read, so it differs in case from neighbours such
        /// as DATA and RESET. A case-sensitive comparison against "READ" would not match it.
        /// </summary>
        public static readonly BODY_MONITORSubcommand read = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 5, "read", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand RESET = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 6, "RESET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly BODY_MONITORSubcommand RAWDATA = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 7, "RAWDATA", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        /// <summary>
        /// GETKEYS closes the list at id 8, so the next unused BODY_MONITOR id is 9.
        /// </summary>
        public static readonly BODY_MONITORSubcommand GETKEYS = new BODY_MONITORSubcommand(Command.BODY_MONITOR, 8, "GETKEYS", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
