namespace GnProtocol
{
    /// <summary>
    /// GN protocol command codes, written into the command byte of a GnpPacket.
    /// </summary>
    public enum GnpCommand : byte
    {
        DEVICE = 0x0D,
        STATUS = 0x12,
        CONFIG = 0x13
    }
}
