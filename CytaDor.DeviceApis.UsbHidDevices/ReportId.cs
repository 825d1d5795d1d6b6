/*
 * Wraps the one byte that identifies a HID report so it can key dictionaries such as
 * ReportCollection's. Equality and hashing both depend on that byte alone.
 */
using System;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// The id in byte 0 of a HID report; 0 when the device does not number its reports.
    /// </summary>
    public struct ReportId : IEquatable<ReportId>
    {
        public ReportId(byte value)
        {
            Value = value;
        }

        public byte Value { get; }

        public static bool operator ==(ReportId a, ReportId b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(ReportId a, ReportId b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Two ids are equal exactly when their bytes match, which is consistent with GetHashCode,
        /// so dictionary lookups find them.
        /// </summary>
        public bool Equals(ReportId other)
        {
            return Value == other.Value;
        }

        public override bool Equals(object obj)
        {
            return obj is ReportId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // Always two uppercase hex digits: a value of 5 prints as 0x05, and 171 prints as
            // 0xAB.
            return $"0x{Value:X2}";
        }
    }
}
