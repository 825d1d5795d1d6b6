using System;

namespace CytaDor.DeviceApis.Bluetooth
{
    /// <summary>
    /// The vendor id a Bluetooth device reports (in the PnP ID of its Device Information service,
    /// or its SDP device id record).
    /// </summary>
    public class VendorId : IEquatable<VendorId>
    {
        /// <summary>
        /// The headsets report the company's USB vendor id.
        /// </summary>
        public static readonly VendorId CytaDor = new VendorId(0x0B0E);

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
