/*
 * Holds a device serial number as a string and is created only through Parse. Parse collapses
 * blank text and one reserved value into the shared Invalid instance. Comparison and hashing
 * ignore case under the invariant culture, while StartsWith matches a prefix with the default
 * string comparison.
 */
using System;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// This is a parsed version of the usb device serial number.
    /// 
    /// It is always assumed to be a string and very little work is done to actually validate it.
    /// </summary>
    public class SerialNumber
        : IEquatable<SerialNumber>
    {
        /// <summary>
        /// Shared result for every rejected input. Its empty Value makes it equal to no parsed
        /// serial other than itself.
        /// </summary>
        public static readonly SerialNumber Invalid = new SerialNumber("");

        private const string BadSerial = "ABADCAFEBABE";

        private SerialNumber(string value)
        {
            Value = value;
        }

        public static SerialNumber Parse(string value)
        {
            return string.IsNullOrWhiteSpace(value) || string.Equals(value, BadSerial, StringComparison.InvariantCultureIgnoreCase)
                ? Invalid
                : new SerialNumber(value);
        }

        public string Value { get; }

        public override string ToString()
        {
            return Value;
        }

        public static bool operator ==(SerialNumber a, SerialNumber b)
        {
            return a?.Equals(b) ?? b is null;
        }
        public static bool operator !=(SerialNumber a, SerialNumber b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return Equals(other as SerialNumber);
        }

        public bool Equals(SerialNumber other)
        {
            return !(other is null) && string.Equals(Value, other.Value, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(Value);
        }

        /// <summary>
        /// Returns false for a null or Invalid prefix, so the empty value never matches everything.
        /// For example, "ABC123" starts with "ABC" but not with "abc".
        /// </summary>
        public bool StartsWith(SerialNumber other)
        {
            return !(other is null) && other != Invalid && !(Value is null) && Value.StartsWith(other.Value);
        }
    }
}
