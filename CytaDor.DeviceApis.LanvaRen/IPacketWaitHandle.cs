using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Waits for one incoming packet; disposing it stops listening.
    /// </summary>
    public interface IPacketWaitHandle : IDisposable
    {
        Task<GnpPacket> Wait(CancellationToken cancellationToken);
    }
}
