using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// Extension methods for <see cref="IPacketAwaiter"/>.
	/// </summary>
	public static class PacketAwaiterExtensions
	{
		/// <summary>
		/// Waits for a <see cref="PacketType.Reply"/> packet matching the specified predicate.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="predicate">Decides whether the packet is a match.</param>
		/// <param name="cancellationToken">Allows cancellation of the operation.</param>
		public static Task<GnpPacket> WaitForReply(this IPacketAwaiter awaiter, Func<GnpPacket, bool> predicate, CancellationToken cancellationToken)
		{
			// The type check runs first, so the caller's predicate only ever sees reply packets.
			return awaiter.WaitFor(packet => packet.Type == PacketType.Reply && predicate(packet), cancellationToken);
		}

		/// <summary>
		/// Waits for a reply packet matching the specified packet.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="packet">The packet for which to wait for the reply.</param>
		/// <param name="cancellationToken">Allows cancellation of the operation.</param>
		public static Task<GnpPacket> WaitForReplyTo(this IPacketAwaiter awaiter, GnpPacket packet, CancellationToken cancellationToken)
		{
			// A read is answered by a reply with the same subcommand; any other packet type is
			// answered by an ACK.
			var isMatchingReply = packet.Type == PacketType.Read ? (Func<GnpPacket, bool>)(reply => packet.Subcommand.Equals(reply.Subcommand)) : reply => reply.Command == Command.ACK;
			// The packet id must match, and a NACK with that id also completes the wait so a
			// refused request fails fast instead of timing out.
			return awaiter.WaitForReply(reply => packet.PacketId.Equals(reply.PacketId) && (isMatchingReply(reply) || reply.Command == Command.NACK), cancellationToken);
		}


		/// <summary>
		/// Waits for an event packet matching the specified predicate.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="predicate">Decides whether the packet is a match.</param>
		/// <param name="cancellationToken">Allows cancellation of the operation.</param>
		public static Task<GnpPacket> WaitForEvent(this IPacketAwaiter awaiter, Func<GnpPacket, bool> predicate, CancellationToken cancellationToken)
		{
			// The type check runs first, so the caller's predicate only ever sees event packets.
			return awaiter.WaitFor(packet => packet.Type == PacketType.Event && predicate(packet), cancellationToken);
		}


		/// <summary>
		/// Waits for an event packet matching the specified subcommand.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="subcommand">The subcommand of the event to wait for.</param>
		/// <param name="cancellationToken">Allows cancellation of the operation.</param>
		public static Task<GnpPacket> WaitForEvent(this IPacketAwaiter awaiter, Subcommand subcommand, CancellationToken cancellationToken)
		{
			// Matches any event with this subcommand regardless of packet id, so an earlier event
			// of the same kind would also complete the wait.
			return awaiter.WaitForEvent(packet => packet.Subcommand == subcommand, cancellationToken);
		}

		/// <summary>
		/// Creates a wait handle for an event packet matching the specified predicate.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="predicate">Decides whether the packet is a match.</param>
		public static IPacketWaitHandle CreateEventWaitHandle(this IPacketAwaiter awaiter, Func<GnpPacket, bool> predicate)
		{
			// The handle subscribes when it is created, so it catches events that arrive before
			// Wait is called; create it before sending the request.
			return awaiter.CreateWaitHandle(packet => packet.Type == PacketType.Event && predicate(packet));
		}

		/// <summary>
		/// Creates a wait handle for an event packet matching the specified subcommand.
		/// </summary>
		/// <param name="awaiter">The packet awaiter.</param>
		/// <param name="subcommand">The subcommand of the event to wait for.</param>
		public static IPacketWaitHandle CreateEventWaitHandle(this IPacketAwaiter awaiter, Subcommand subcommand)
		{
			return awaiter.CreateEventWaitHandle(packet => packet.Subcommand == subcommand);
		}
	}
}
