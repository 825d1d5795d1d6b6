using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.LanvaRen.DataTypes;

namespace CytaDor.DeviceApis.LanvaRen
{
	/// <summary>
	/// Abstract base class for various kinds of packet data.
	/// Use one of the descendants to wrap a simple packet of data.
	/// </summary>
	public abstract partial class PacketData : IEquatable<PacketData>, IReadOnlyList<byte>
	{
		/// <summary>
		/// The empty packet data (no data).
		/// </summary>
		public static readonly PacketData Empty = new Raw(Array.Empty<byte>());

		/// <summary>
		/// The maximum size in bytes of data in a LanvaRen packet.
		/// </summary>
		public const int MaxSize = 58;

		/// <summary>
		/// Filled lazily by Serialize on first use and then reused, so later changes in a subclass
		/// are not seen.
		/// </summary>
		private byte[] data;

		/// <summary>
		/// Called to get the byte array the first time <see cref="GetBytes"/> is called.
		/// </summary>
		protected abstract byte[] Serialize();

		/// <summary>
		/// Gets the data byte at a specific index.
		/// </summary>
		/// <param name="i">Index in the byte array</param>
		/// <returns>The byte.</returns>
		public byte this[int i] => GetBytes()[i];

		/// <inheritdoc/>
		public int Count => Length;

		/// <summary>
		/// The length of the data enclosed in this packet data.
		/// </summary>
		public virtual byte Length => (byte)GetBytes().Length;

		/// <summary>
		/// Gets the data as a byte array.
		/// </summary>
		public byte[] GetBytes() => data ?? (data = Serialize());

		/// <summary>
		/// Converts an int value to a <see cref="DataTypes.Short"/> packet data.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The packet data.</returns>
		public static implicit operator PacketData(int value) => new DataTypes.Short((short)value);

		/// <summary>
		/// Converts a string value to a <see cref="DataTypes.Utf8String"/> packet data.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <returns>The packet data.</returns>
		public static implicit operator PacketData(string value) => new Utf8String(value);

		/// <summary>
		/// Determines whether the specified object is equal to the PacketData.
		/// </summary>
		/// <param name="other">The object to compare with the PacketData.</param>
		/// <returns><c>true</c> if the PacketData and the specified object are equals. <c>false</c> otherwise.</returns>
		public bool Equals(PacketData other)
		{
			// Null never equals any instance.
			if (other == null)
			{
				return false;
			}
			if (ReferenceEquals(this, other))
			{
				return true;
			}

			// Equality is by content: two different subclasses with the same bytes compare equal.
			return GetBytes().SequenceEqual(other.GetBytes());

		}

		/// <inheritdoc/>
		public override bool Equals(object obj) => Equals(obj as PacketData);

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = 17;
				foreach (byte b in GetBytes())
				{
					hash = hash * 31 + b;
				}
				return hash;
			}
		}

		/// <summary>
		///     Returns the data bytes printed in hexadecimal.
		/// </summary>
		/// <returns>
		///     The data in hexadecimal.
		/// </returns>
		public override string ToString() => Bytes.PrintInHex(GetBytes());

		/// <inheritdoc/>
		public IEnumerator<byte> GetEnumerator() => ((IReadOnlyList<byte>)GetBytes()).GetEnumerator();

		/// <inheritdoc/>
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}
