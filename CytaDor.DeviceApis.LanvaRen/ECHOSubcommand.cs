/*
 * Defines the ECHO command's single subcommand, TEST, with id 0x00, allowing write, read, reply
 * and event packets.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// ECHO Subcommands.
    /// </summary>
    public class ECHOSubcommand : Subcommand
    {
        /// <summary>
        /// Private, so only code in this class can create values; the arguments go straight to the
        /// Subcommand base.
        /// </summary>
        private ECHOSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        /// <summary>
        /// The TEST subcommand.
        /// </summary>
        public static readonly ECHOSubcommand TEST = new ECHOSubcommand(Command.ECHO, 0x00, "TEST",
            new[]
            {
                PacketType.Write, PacketType.Read, PacketType.Reply, PacketType.Event
            });
    }
}
