using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// Extensions to provide utility methods to extend the functionality of the interfaces.
	/// </summary>
	public static class IPacketWaitHandleExtensions
	{
		/// <summary>
		/// Waits for this wait handle, aborting after the specified timeout expires.
		/// </summary>
		/// <param name="waitHandle">The waitHandle to wait on.</param>
		/// <param name="timeout">The maximum time to wait for.</param>
		public static async Task<GnpPacket> Wait(this IPacketWaitHandle waitHandle, System.TimeSpan timeout)
		{
			// The token source cancels itself once the timeout elapses, so the wait ends as
			// cancelled rather than hanging; disposing it after the await stops the timer.
			using var timeoutTokenSource = new CancellationTokenSource(timeout);
			return await waitHandle.Wait(timeoutTokenSource.Token);
		}
	}
}
