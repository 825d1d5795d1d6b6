/*
 * Event payload carrying a single GnpPacket, set at construction and read-only afterwards.
 */
using System;

namespace CytaDor.DeviceApis.LanvaRen
{
    public class GnProtocolPacketInputEventArgs : EventArgs
    {
        public GnProtocolPacketInputEventArgs(GnpPacket packet)
        {
            Packet = packet;
        }

        public GnpPacket Packet { get; }
    }
}
