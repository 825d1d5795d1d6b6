/*
 * Helpers for joining bytes and byte arrays into one buffer and for formatting bytes as hex text
 * for display.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.LanvaRen
{
	internal static class Bytes
	{
		public const byte Zero = 0;

		public static byte[] Concat(byte b, byte[] bytes)
		{
			byte[] ret = new byte[bytes.Length + 1];
			ret[0] = b;
			bytes.CopyTo(ret, 1);

			return ret;
		}

		public static byte[] Concat(byte[] a, byte[] b)
		{
			// When either side is empty, the other array itself is returned rather than a copy, so
			// the caller may end up sharing it.
			if (a.Length == 0)
				return b;
			if (b.Length == 0)
				return a;

			byte[] ret = new byte[a.Length + b.Length];
			a.CopyTo(ret, 0);
			b.CopyTo(ret, a.Length);

			return ret;
		}

		public static byte[] Concat(params byte[][] arrays)
		{
			if (arrays.Length == 0)
				return new byte[0];
			else if (arrays.Length == 1)
				return arrays[0];

			byte[] ret = arrays[0];

			// Joins the arrays pairwise from left to right; for example, arrays of 2, 3 and 1
			// bytes give 5 bytes, then 6.
			for (int i = 1; i < arrays.Length; i++)
				ret = Concat(ret, arrays[i]);

			return ret;
		}

		public static string PrintInHex(IEnumerable<byte> bytes)
		{
			return string.Join(" ", bytes.Select(b => $"0x{b:X2}"));
		}
	}
}
