/*
 * Exception that keeps a NACKSubcommand; the one-argument constructor uses that subcommand's Name
 * as its message.
 */
#nullable enable

using System;

namespace CytaDor.DeviceApis.LanvaRen
{
	public class GnpNackException : ApplicationException
	{
		public NACKSubcommand Nack { get; }

		public GnpNackException(NACKSubcommand nack)
			: this(nack.Name, nack)
		{ }

		public GnpNackException(string message, NACKSubcommand nack)
            : base(message)
        {
			Nack = nack;
		}
	}
}
