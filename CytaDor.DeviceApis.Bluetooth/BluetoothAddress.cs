using System;
using System.Globalization;
using System.Linq;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth
{
    /// <summary>
    /// A 48-bit Bluetooth device address. <see cref="Bytes"/> holds it most significant byte first,
    /// the order in which it is written (00:11:22:33:44:55).
    /// </summary>
    public sealed class BluetoothAddress : IEquatable<BluetoothAddress>
    {
        private const int Length = 6;

        private readonly byte[] bytes;

        /// <summary>
        /// From the numeric form Windows uses; only the low 48 bits count.
        /// </summary>
        public BluetoothAddress(ulong address)
        {
            bytes = new byte[Length];
            for (var i = 0; i < Length; i++)
            {
                bytes[Length - 1 - i] = (byte)(address >> (8 * i));
            }
        }

        public BluetoothAddress(byte[] address)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address));
            }

            if (address.Length != Length)
            {
                throw new ArgumentException($"A Bluetooth address has {Length} bytes.", nameof(address));
            }

            bytes = (byte[])address.Clone();
        }

        public byte[] Bytes => (byte[])bytes.Clone();

        /// <summary>
        /// Reads twelve hex digits without separators, most significant first; anything else gives
        /// None.
        /// </summary>
        public static Option<BluetoothAddress> Parse(string value)
        {
            if (value == null || value.Length != 2 * Length ||
                !ulong.TryParse(value, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var address))
            {
                return Option.None<BluetoothAddress>();
            }

            return Option.Some(new BluetoothAddress(address));
        }

        public static bool operator ==(BluetoothAddress a, BluetoothAddress b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(BluetoothAddress a, BluetoothAddress b) => !(a == b);

        public override bool Equals(object obj) => Equals(obj as BluetoothAddress);

        public bool Equals(BluetoothAddress other) => !(other is null) && bytes.SequenceEqual(other.bytes);

        public override int GetHashCode() => bytes.Aggregate(17, (hash, b) => hash * 31 + b);

        public override string ToString() => string.Join(":", bytes.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
    }
}
