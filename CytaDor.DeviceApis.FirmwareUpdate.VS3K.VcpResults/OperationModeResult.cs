using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents the parsed operation mode from the Value portion of a VCP response
    /// </summary>
    public class OperationModeResult
    {
        /// <summary>
        /// The parsed operation mode (0x00 = Operational Mode, 0x01 = Bootloader Mode)
        /// </summary>
        public byte Mode { get; set; }

        /// <summary>
        /// Parses the Value portion of a VcpResult from IsInBootloaderMode command
        /// </summary>
        /// <param name="value">The Value hex string from the VcpResult</param>
        /// <returns>OperationModeResult with the parsed mode</returns>
        /// <exception cref="ArgumentException">Thrown when the value cannot be parsed into a valid mode</exception>
        public static OperationModeResult Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value string cannot be null or whitespace", nameof(value));
            }

            if (value.Length < 2)
            {
                throw new ArgumentException($"Value string is too short. Expected at least 2 characters, got {value.Length}", nameof(value));
            }

            // Only the first two hex characters are read. For example, "01" gives mode 1, and any
            // longer value is accepted with the rest ignored.
            try
            {
                // The first byte of the Value is the operation mode
                // 0x00 = Operational Mode (normal operation)
                // 0x01 = Bootloader Mode (upgrade mode)
                byte mode = Convert.ToByte(value.Substring(0, 2), 16);

                return new OperationModeResult
                {
                    Mode = mode
                };
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new ArgumentException($"Failed to parse operation mode from value string: {ex.Message}", nameof(value), ex);
            }
        }

        /// <summary>
        /// Tries to parse the Value portion of a VcpResult
        /// </summary>
        /// <param name="value">The Value hex string from the VcpResult</param>
        /// <param name="result">The parsed result if successful, null otherwise</param>
        /// <returns>True if parsing succeeded, false otherwise</returns>
        public static bool TryParse(string value, out OperationModeResult? result)
        {
            // Unlike the other parsers, there is no pre-check here. Every failure goes through an
            // exception that is turned into false.
            try
            {
                result = Parse(value);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        public override string ToString()
        {
            return $"OperationMode: 0x{Mode:X2}";
        }
    }
}
