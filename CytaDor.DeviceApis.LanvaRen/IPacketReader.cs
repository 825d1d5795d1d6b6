namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Turns the bytes of a whole packet into a packet.
    /// </summary>
    public interface IPacketReader
    {
        GnpPacket Read(byte[] bytes);
    }
}
