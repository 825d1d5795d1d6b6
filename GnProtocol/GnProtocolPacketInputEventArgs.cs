/*
 * Carries one received packet to handlers of IGnProtocol's packet events.
 */
using System;

namespace GnProtocol
{
    public class GnProtocolPacketInputEventArgs : EventArgs
    {
        public GnpPacket Packet { get; set; }
    }
}
