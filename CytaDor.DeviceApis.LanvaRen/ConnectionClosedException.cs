/*
 * Exception with a fixed message for a device connection that has closed.
 */
#nullable enable

using System;

namespace CytaDor.DeviceApis.LanvaRen
{
	public class ConnectionClosedException : Exception
	{
		public ConnectionClosedException()
			: base("The connection to the device has been closed.")
		{ }
	}
}
