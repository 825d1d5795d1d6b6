namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// A subcommand id that the command's subcommand class does not name. It came in on a packet,
    /// so every packet type is accepted.
    /// </summary>
    public class UnknownSubcommand : Subcommand
    {
        public UnknownSubcommand(Command command, int id)
            : base(command, id, "Unknown", PacketType.Read, PacketType.Write, PacketType.Reply, PacketType.Event)
        {
        }
    }
}
