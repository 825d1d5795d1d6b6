using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// Extension methods for tasks returning <see cref="PacketData"/>.
	/// </summary>
	public static class PacketReplyExtensions
	{
		/// <summary>
		/// Awaits the specified request. Automatically converts and deserialize the returned <see cref="PacketData"/>
		/// </summary>
		/// <typeparam name="T">The type of the returned object.</typeparam>
		/// <param name="request">The request.</param>
		/// <param name="deserializer">The deserializer.</param>
		/// <returns>The packet data deserialized to a typed object.</returns>
		public static async Task<T> Deserialize<T>(this Task<PacketData> request, Func<PacketData, T> deserializer)
		{
			// Exceptions and cancellation from the request propagate here, and the deserializer
			// never runs.
			var data = await request;
			return deserializer(data);
		}
	}
}
