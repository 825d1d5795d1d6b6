using System;

namespace GnProtocol
{
    /// <summary>
    /// Synchronous GN protocol transport: sends packets, waits for the matching reply and raises
    /// the event and reply packets the device sends.
    /// </summary>
    public interface IGnProtocol : IDisposable
    {
        event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolEventPacketReceived;
        event EventHandler<GnProtocolPacketInputEventArgs> GnProtocolReplyPacketReceived;

        /// <summary>
        /// In seconds.
        /// </summary>
        int ResponseTimeout { get; set; }

        void SendGnProtocolPacket(GnpPacket packet);

        GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet);

        GnpPacket SendGnProtocolPacketAndWaitForResponse(GnpPacket packet, int responseTimeoutMs);
    }
}
