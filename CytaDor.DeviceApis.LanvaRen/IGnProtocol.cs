using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// A GN protocol connection to a device: sends packets and, as a listener, reports the reply
    /// and event packets that come back.
    /// </summary>
    public interface IGnProtocol : IGnProtocolListener, IDisposable
    {
        /// <summary>
        /// The wait for a reply used when the caller gives none.
        /// </summary>
        TimeSpan ResponseTimeout { get; set; }

        Task SendGnProtocolPacketAsync(GnpPacket packet, CancellationToken cancellationToken);

        Task<GnpPacket> SendGnProtocolPacketAndWaitForResponseAsync(GnpPacket packet, TimeSpan responseTimeout,
            CancellationToken cancellationToken);
    }
}
