namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// The packet type held in the top two bits of a packet's fourth byte (bytes[3] &amp; 0xC0).
    /// Event is 0, so a default(PacketType) entry names an event.
    /// </summary>
    public enum PacketType : byte
    {
        Event = 0x00,
        Read = 0x40,
        Write = 0x80,
        Reply = 0xC0,
    }
}
