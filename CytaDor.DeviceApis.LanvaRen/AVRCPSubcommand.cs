/*
 * Defines the three Command.AVRCP subcommands: RAWCMD, NOTIFY and FUNCTION, with ids 0, 1 and 2.
 * Each passes Read and Reply as its packet types to the Subcommand base.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    public class AVRCPSubcommand : Subcommand
    {
        /// <summary>
        /// The constructor is private, so these three fields are the only instances.
        /// </summary>
        private AVRCPSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly AVRCPSubcommand RAWCMD = new AVRCPSubcommand(Command.AVRCP, 0, "RAWCMD", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AVRCPSubcommand NOTIFY = new AVRCPSubcommand(Command.AVRCP, 1, "NOTIFY", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });

        public static readonly AVRCPSubcommand FUNCTION = new AVRCPSubcommand(Command.AVRCP, 2, "FUNCTION", new PacketType[2]
        {
            PacketType.Read,
            PacketType.Reply
        });
    }
}
