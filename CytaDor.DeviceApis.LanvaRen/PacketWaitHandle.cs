using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// Waits for an incoming LanvaRen packet matching a predicate.
	/// </summary>
	public sealed class PacketWaitHandle : IPacketWaitHandle
	{
		/// <summary>
		/// Listens to both reply and event packets and completes with the first one the predicate
		/// accepts.
		/// </summary>
		private readonly IGnProtocolListener lanvaRen;
		private readonly Func<GnpPacket, bool> packetPredicate;
		private readonly CancellationToken globalCancellation;
		private readonly TaskCompletionSource<GnpPacket> responseTask;

		/// <summary>
		/// Initializes a new instance of the <see cref="PacketWaitHandle"/> class.
		/// </summary>
		/// <param name="lanvaRen">The listener providing the incoming packets.</param>
		/// <param name="packetPredicate">Decides whether the packet is a match.</param>
		public PacketWaitHandle(IGnProtocolListener lanvaRen, Func<GnpPacket, bool> packetPredicate) : this(lanvaRen, packetPredicate, CancellationToken.None)
		{
		}

		internal PacketWaitHandle(IGnProtocolListener lanvaRen, Func<GnpPacket, bool> packetPredicate, CancellationToken globalCancellation)
		{
			this.lanvaRen = lanvaRen;
			this.packetPredicate = packetPredicate;
			this.globalCancellation = globalCancellation;

			this.responseTask = new TaskCompletionSource<GnpPacket>(TaskCreationOptions.RunContinuationsAsynchronously);
			lanvaRen.GnProtocolReplyPacketReceived += LanvaRen_LanvaRenPacketReceived;
			lanvaRen.GnProtocolEventPacketReceived += LanvaRen_LanvaRenPacketReceived;
		}

		/// <summary>
		/// May run on the listener's thread; TrySetResult ignores later matches once a result is
		/// set, and the waiter's continuation runs on the pool, not on the listener's thread.
		/// </summary>
		private void LanvaRen_LanvaRenPacketReceived(object sender,
			GnProtocolPacketInputEventArgs e)
		{
			if (packetPredicate(e.Packet))
			{
				responseTask.TrySetResult(e.Packet);
			}
		}

		/// <summary>
		/// Waits asynchronously.
		/// </summary>
		public async Task<GnpPacket> Wait(CancellationToken cancellationToken)
		{
			// Either the caller's token or the global token cancels the wait.
			using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, globalCancellation);
			// The registration is not disposed, so a cancellation after a result was set does
			// nothing because TrySetCanceled loses to the stored result.
			linkedCancellation.Token.Register(() =>
			{
				responseTask.TrySetCanceled();
			});

			return await responseTask.Task;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			lanvaRen.GnProtocolReplyPacketReceived -= LanvaRen_LanvaRenPacketReceived;
			lanvaRen.GnProtocolEventPacketReceived -= LanvaRen_LanvaRenPacketReceived;
		}
	}
}
