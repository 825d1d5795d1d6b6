/*
 * Convenience overloads over IGnProtocol that supply default arguments and wrap a single
 * request-response exchange.
 */
#nullable enable

using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
	public static class IGnProtocolExtensions
	{
		public static Task SendGnProtocolPacketAsync(this IGnProtocol gnProtocol, GnpPacket packet)
		{
			return gnProtocol.SendGnProtocolPacketAsync(packet, CancellationToken.None);
		}

		public static Task<GnpPacket> SendGnProtocolPacketAndWaitForResponseAsync(this IGnProtocol gnp, GnpPacket packet)
		{
			// Falls back to the protocol's own ResponseTimeout, then chains to the overload that
			// adds CancellationToken.None, so these calls cannot be cancelled.
			return gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet, gnp.ResponseTimeout);
		}

		public static Task<GnpPacket> SendGnProtocolPacketAndWaitForResponseAsync(this IGnProtocol gnp, GnpPacket packet, TimeSpan responseTimeout)
		{
			return gnp.SendGnProtocolPacketAndWaitForResponseAsync(packet, responseTimeout, CancellationToken.None);
		}

		public static async Task<PacketData> Read(this IGnProtocol gnp, Subcommand subcommand, Address address)
		{
			var request = GnpPacket.CreateReadPacket(subcommand, address);
			// Sends the read request built from the subcommand and address, awaits the response
			// and returns only its Data. Errors from sending or waiting propagate to the caller.
			var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(request);
			return response.Data;
		}

		public static async Task Write(this IGnProtocol gnp, Subcommand subcommand, Address address, PacketData data)
		{
			var request = GnpPacket.CreateWritePacket(subcommand, address, data);
			// The response is awaited so that failures surface here, but its contents are
			// discarded.
			await gnp.SendGnProtocolPacketAndWaitForResponseAsync(request);
		}
	}
}
