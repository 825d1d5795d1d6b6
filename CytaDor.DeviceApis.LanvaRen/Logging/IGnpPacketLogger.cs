/*
 * Takes a packet and whether it was sent or received, to log it.
 */
namespace CytaDor.DeviceApis.LanvaRen.Logging
{
    public interface IGnpPacketLogger
    {
        void LogGnpPacket(PacketDirection direction, GnpPacket packet);
    }
}
