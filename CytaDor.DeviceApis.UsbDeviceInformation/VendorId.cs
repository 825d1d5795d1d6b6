/*
 * Wraps a USB vendor id as a value type-like object: two instances are equal when their Value
 * matches, the hash is Value itself, and ToString pads to four hex digits, so Value 2 prints
 * "0x0002".
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A USB vendor id (VID).
    /// </summary>
    public class VendorId : IEquatable<VendorId>
    {
        public static readonly VendorId Fenlario = new VendorId(0x0B0E);
        public static readonly VendorId AltiaSystems = new VendorId(0x2D32);
        public static readonly VendorId WelbeRel = new VendorId(0x2F53);

        public VendorId(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public static bool operator ==(VendorId a, VendorId b) => a?.Equals(b) ?? b is null;

        public static bool operator !=(VendorId a, VendorId b) => !(a == b);

        public override bool Equals(object obj) => Equals(obj as VendorId);

        public bool Equals(VendorId other) => !(other is null) && Value == other.Value;

        public override int GetHashCode() => Value;

        public override string ToString() => $"0x{Value:X4}";
    }
}
