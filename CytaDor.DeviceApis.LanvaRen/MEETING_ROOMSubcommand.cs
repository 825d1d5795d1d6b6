/*
 * Defines the two Command.MEETING_ROOM subcommands, BOOKING_NOW (id 0) and DELETE_NOW (id 1). Each
 * gives the Subcommand base Read and Reply as its packet types, and the private constructor makes
 * them the only instances.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class MEETING_ROOMSubcommand : Subcommand
    {
        private MEETING_ROOMSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly MEETING_ROOMSubcommand BOOKING_NOW = new MEETING_ROOMSubcommand(Command.MEETING_ROOM, 0, "BOOKING_NOW", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly MEETING_ROOMSubcommand DELETE_NOW = new MEETING_ROOMSubcommand(Command.MEETING_ROOM, 1, "DELETE_NOW", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
