/*
 * Wraps a GATT service UUID with value equality on the Guid, so ids built separately from the same
 * Guid compare equal and hash alike.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    /// <summary>
    /// The UUID of a GATT service.
    /// </summary>
    public sealed class GattServiceId : IEquatable<GattServiceId>
    {
        /// <summary>
        /// The GATT service that carries the GN protocol.
        /// </summary>
        public static readonly GattServiceId Veldazo = new GattServiceId(new Guid("0000feff-0000-1000-8000-00805f9b34fb"));

        public GattServiceId(Guid value)
        {
            Value = value;
        }

        public Guid Value { get; }

        /// <summary>
        /// When a is null, ?? falls back to b is null, so two null ids are equal and a null never
        /// equals a non-null id.
        /// </summary>
        public static bool operator ==(GattServiceId a, GattServiceId b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(GattServiceId a, GattServiceId b) => !(a == b);

        public override bool Equals(object obj) => Equals(obj as GattServiceId);

        public bool Equals(GattServiceId other) => !(other is null) && Value == other.Value;

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
