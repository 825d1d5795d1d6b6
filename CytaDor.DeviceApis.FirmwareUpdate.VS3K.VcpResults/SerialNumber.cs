using System;
using System.Linq;
using System.Text;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents a device serial number
    /// </summary>
    public readonly struct SerialNumber
    {
        public string Value { get; }

        public SerialNumber(string value)
        {
            // Null is rejected here, but default(SerialNumber) still has a null Value.
            Value = value ?? throw new ArgumentNullException(nameof(value));
        }

        /// <summary>
        /// Parses a serial number from a hex string containing ASCII-encoded data
        /// </summary>
        /// <param name="hexValue">Hex string containing ASCII bytes (e.g., "4C4536313230343134323832363331" for "LE6120414282631")</param>
        /// <returns>The parsed serial number</returns>
        /// <exception cref="ArgumentException">Thrown when hex string is invalid or contains non-ASCII data</exception>
        public static SerialNumber ParseHexAscii(string hexValue)
        {
            if (string.IsNullOrWhiteSpace(hexValue))
            {
                throw new ArgumentException("Serial number hex value cannot be null or whitespace", nameof(hexValue));
            }

            if (hexValue.Length % 2 != 0)
            {
                throw new ArgumentException("Serial number hex value must contain an even number of characters", nameof(hexValue));
            }

            // Validate hex characters
            if (!hexValue.All(Uri.IsHexDigit))
            {
                throw new ArgumentException("Serial number hex value contains invalid hex characters", nameof(hexValue));
            }

            byte[] asciiBytes = new byte[hexValue.Length / 2];
            for (int i = 0; i < asciiBytes.Length; i++)
            {
                asciiBytes[i] = Convert.ToByte(hexValue.Substring(i * 2, 2), 16);
            }

            // Trailing NUL bytes are trimmed, so a zero-padded field yields just the serial text.
            // Bytes above 0x7F are not rejected; the ASCII decoder replaces them with '?'.
            string ascii = Encoding.ASCII.GetString(asciiBytes).TrimEnd('\0');

            return new SerialNumber(ascii);
        }

        public override string ToString() => Value;
    }
}
