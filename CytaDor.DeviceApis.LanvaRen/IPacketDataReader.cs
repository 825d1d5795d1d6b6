namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Turns the data bytes of a packet into packet data.
    /// </summary>
    public interface IPacketDataReader
    {
        PacketData Read(Subcommand subcommand, PacketType attribute, byte[] input);
    }
}
