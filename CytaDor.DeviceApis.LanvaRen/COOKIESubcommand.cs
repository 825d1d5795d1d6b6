/*
 * Defines the two Command.COOKIE subcommands, GET with id 0 and SET with id 1. Each hands the
 * Subcommand base Read and Reply as its packet types, and the private constructor keeps these two
 * as the only instances.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class COOKIESubcommand : Subcommand
    {
        private COOKIESubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly COOKIESubcommand GET = new COOKIESubcommand(Command.COOKIE, 0, "GET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly COOKIESubcommand SET = new COOKIESubcommand(Command.COOKIE, 1, "SET", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
