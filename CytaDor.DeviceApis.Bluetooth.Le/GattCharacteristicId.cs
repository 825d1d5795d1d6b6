/*
 * Wraps a characteristic UUID with equality, hash and text taken from the Guid alone, so two
 * instances built from the same Guid match with == and as dictionary keys.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    /// <summary>
    /// The UUID of a GATT characteristic.
    /// </summary>
    public sealed class GattCharacteristicId : IEquatable<GattCharacteristicId>
    {
        /// <summary>
        /// The GATT characteristic that carries the GN protocol.
        /// </summary>
        public static readonly GattCharacteristicId Veldazo = new GattCharacteristicId(new Guid("8b5b80c0-ac6d-11e4-baef-0002a5d5c51b"));

        public GattCharacteristicId(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        /// <summary>
        /// a?.Equals(b) handles a non-null a; when a is null the result is whether b is also null,
        /// so null == null is true.
        /// </summary>
        public static bool operator ==(GattCharacteristicId a, GattCharacteristicId b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(GattCharacteristicId a, GattCharacteristicId b) => !(a == b);

        public override bool Equals(object obj) => Equals(obj as GattCharacteristicId);

        public bool Equals(GattCharacteristicId other) => !(other is null) && Value == other.Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
