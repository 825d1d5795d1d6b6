using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Represents a MAC address.
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public readonly record struct MacAddress
    {
        /// <summary>
        /// Holds 12 uppercase hex characters with no separators. For a default instance it is null,
        /// and then both ToString and the string conversion return null.
        /// </summary>
        private readonly string _value;

        /// <summary>
        /// Private so the only route to a non-default value is TryParse, which keeps the normalized
        /// form.
        /// </summary>
        private MacAddress(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Parses a MAC address from a string. The string is expected to contain 12 hexadecimal characters.
        /// Colons, hyphens, and spaces are removed from the string, and the result is converted to uppercase.
        /// </summary>
        /// <param name="value">The string containing the MAC address.</param>
        /// <returns>A new instance of <see cref="MacAddress"/> representing the parsed MAC address.</returns>
        /// <exception cref="ArgumentException">The string is not a valid MAC address.</exception>
        public static MacAddress Parse(string value)
        {
            if (!TryParse(value, out var macAddress))
            {
                throw new ArgumentException($"Invalid MAC address format: '{value}'. Expected 12 hexadecimal characters.", nameof(value));
            }

            return macAddress;
        }

        /// <summary>
        /// Tries to parse a MAC address from a string. The string is expected to contain 12 hexadecimal characters.
        /// Colons, hyphens, and spaces are removed from the string, and the result is converted to uppercase.
        /// </summary>
        /// <param name="value">The string containing the MAC address.</param>
        /// <param name="macAddress">The parsed MAC address if the parsing succeeds, otherwise the default value.</param>
        /// <returns>True if the parsing succeeds, otherwise false.</returns>
        public static bool TryParse(string value, out MacAddress macAddress)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                macAddress = default;
                return false;
            }

            // Only colons, hyphens and spaces are stripped, anywhere in the string.
            // "00-11-22-33-44-55" becomes "001122334455", while dots or other separators leave the
            // length wrong and fail.
            var cleanValue = value.Replace(":", "").Replace("-", "").Replace(" ", "").Trim();
            // The length is checked before the hex scan, so strings that are too short or too long
            // are rejected cheaply.
            if (cleanValue.Length != 12)
            {
                macAddress = default;
                return false;
            }

            if (!IsHexString(cleanValue))
            {
                macAddress = default;
                return false;
            }

            // Uppercasing makes "aabbccddeeff" and "AA:BB:CC:DD:EE:FF" compare equal under the
            // record struct equality.
            macAddress = new MacAddress(cleanValue.ToUpperInvariant());
            return true;
        }

        private static bool IsHexString(string str)
        {
            foreach (var c in str)
            {
                // Accepts 0-9, A-F and a-f only. The pattern relies on "and" binding tighter than
                // "or", so the three ranges between those groups are excluded.
                if (c is < '0' or > '9' and < 'A' or > 'F' and < 'a' or > 'f')
                {
                    return false;
                }
            }

            return true;
        }

        public override string ToString() => _value;

        /// <summary>
        /// Returns null for a default MacAddress, so callers converting to string must allow for
        /// that.
        /// </summary>
        public static implicit operator string(MacAddress macAddress) => macAddress._value;
        /// <summary>
        /// Throws ArgumentException on bad input, unlike TryParse.
        /// </summary>
        public static explicit operator MacAddress(string value) => Parse(value);
    }
}
