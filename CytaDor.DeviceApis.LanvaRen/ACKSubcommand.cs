/*
 * Subcommand type for the ACK command.
 */
namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// ACK Subcommands.
    /// </summary>
    public class ACKSubcommand : Subcommand
    {
        /// <summary>
        /// Private, so instances come only from inside this class.
        /// </summary>
        private ACKSubcommand(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }
    }
}
