/*
 * Signals that mutually exclusive command-line options were given together. The exit code mapping
 * turns it into InvalidArguments.
 */
using System;
using System.Collections.Generic;

namespace CydaZo
{
	public class ConflictingArgumentsException : ArgumentException
	{
		public ConflictingArgumentsException(IEnumerable<string> argumentNames)
			: base(BuildMessage(argumentNames))
		{
		}

		private static string BuildMessage(IEnumerable<string> names)
		{
			// Joins the names in the order given, e.g. "Conflicting arguments: -transferonly,
			// -deferupdate.".
			return "Conflicting arguments: " + string.Join(", ", names) + ".";
		}
	}
}
