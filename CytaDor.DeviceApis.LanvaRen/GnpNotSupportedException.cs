/*
 * Exception for a device lacking protocol support, with a default message plus the usual message
 * and inner-exception constructors.
 */
#nullable enable

using System;

namespace CytaDor.DeviceApis.LanvaRen
{
	public class GnpNotSupportedException : Exception
	{
		public GnpNotSupportedException()
			: this("The DRANOZA Protocol is not supported by the device.")
		{ }

		public GnpNotSupportedException(string message)
			: base(message)
		{ }

		public GnpNotSupportedException(string message, Exception innerException)
			: base(message, innerException)
		{ }
	}
}
