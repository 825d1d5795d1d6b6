using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
    /// <summary>
    /// Abstract packet awaiter.
    /// </summary>
    public interface IPacketAwaiter
    {
        /// <summary>
        /// Waits asynchronously for the packet to arrive.
        /// </summary>
        /// <param name="predicate">The packet to wait for.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>
        /// An <see cref="Task"/> representing the asynchronous operation. The task returns the received packet.
        /// </returns>
        Task<GnpPacket> WaitFor(Func<GnpPacket, bool> predicate, CancellationToken cancellationToken);

        /// <summary>
        /// Creates a new <see cref="IPacketWaitHandle"/> that allows you to asynchronously wait for a specific packet.
        /// </summary>
        /// <param name="predicate">The packet to wait for.</param>
        IPacketWaitHandle CreateWaitHandle(Func<GnpPacket, bool> predicate);

        /// <summary>
        /// Cancels all ongoing wait handles.
        /// </summary>
        void CancelAllWaitHandles();
    }

    /// <summary>
    /// The packet awaiter is responsible for awaiting the arrival of a packet using asynchronous operations.
    /// </summary>
    public sealed class PacketAwaiter : IPacketAwaiter, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PacketAwaiter"/> class.
        /// </summary>
        /// <param name="packetListener">The packet listener.</param>
        public PacketAwaiter(IGnProtocolListener packetListener)
        {
            // The listener is only handed on to each wait handle.
            this.listener = packetListener;
            // One source is shared by all handles, so CancelAllWaitHandles reaches every handle
            // created by this awaiter.
            this.globalCancellation = new CancellationTokenSource();
        }

        /// <inheritdoc />
        public IPacketWaitHandle CreateWaitHandle(Func<GnpPacket, bool> predicate) => new PacketWaitHandle(this.listener, predicate, this.globalCancellation.Token);

        /// <inheritdoc />
        public async Task<GnpPacket> WaitFor(Func<GnpPacket, bool> predicate, CancellationToken cancellationToken)
        {
            // The handle is disposed whether the wait returns, faults or is canceled.
            using (IPacketWaitHandle handle = this.CreateWaitHandle(predicate))
            {
                return await handle.Wait(cancellationToken);
            }
        }

        /// <inheritdoc />
        public void CancelAllWaitHandles()
        {
            // Cancellation cannot be undone. Handles created afterwards receive an
            // already-canceled token.
            this.globalCancellation.Cancel();
        }

        private IGnProtocolListener listener;
        private readonly CancellationTokenSource globalCancellation;

        /// <inheritdoc />
        public void Dispose()
        {
            // After this, CreateWaitHandle throws ObjectDisposedException when it reads the token.
            this.globalCancellation.Dispose();
        }
    }
}
