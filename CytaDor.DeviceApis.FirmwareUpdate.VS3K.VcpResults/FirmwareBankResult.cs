using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents the parsed bank number from the Value portion of a VCP response
    /// </summary>
    public class FirmwareBankResult
    {
        /// <summary>
        /// The parsed bank number (0x00 = Bank 0, 0x01 = Bank 1)
        /// </summary>
        public byte BankNumber { get; set; }

        /// <summary>
        /// Parses the Value portion of a VcpResult from SetCoR or SetFoR command
        /// </summary>
        /// <param name="value">The Value hex string from the VcpResult</param>
        /// <returns>FirmwareBankResult with the parsed bank number</returns>
        /// <exception cref="ArgumentException">Thrown when the value cannot be parsed into a bank number</exception>
        public static FirmwareBankResult Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value string cannot be null or whitespace", nameof(value));
            }

            if (value.Length < 2)
            {
                throw new ArgumentException($"Value string is too short. Expected at least 2 characters, got {value.Length}", nameof(value));
            }

            try
            {
                // The first byte of the Value is the bank number
                // 0x0000 = Bank 0
                // 0x0001 = Bank 1
                byte bankNumber = Convert.ToByte(value.Substring(0, 2), 16);

                return new FirmwareBankResult
                {
                    BankNumber = bankNumber
                };
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException)
            {
                throw new ArgumentException($"Failed to parse bank number from value string: {ex.Message}", nameof(value), ex);
            }
        }

        /// <summary>
        /// Tries to parse the Value portion of a VcpResult
        /// </summary>
        /// <param name="value">The Value hex string from the VcpResult</param>
        /// <param name="result">The parsed result if successful, null otherwise</param>
        /// <returns>True if parsing succeeded, false otherwise</returns>
        public static bool TryParse(string value, out FirmwareBankResult? result)
        {
            result = null;

            if (string.IsNullOrWhiteSpace(value) || value.Length < 2)
            {
                return false;
            }

            try
            {
                // This repeats the conversion done in Parse instead of calling it, so the result
                // for valid input is the same.
                byte bankNumber = Convert.ToByte(value.Substring(0, 2), 16);

                result = new FirmwareBankResult
                {
                    BankNumber = bankNumber
                };

                return true;
            }
            catch
            {
                return false;
            }
        }

        public override string ToString()
        {
            return $"Bank {BankNumber:X2}";
        }

        public override bool Equals(object? obj)
        {
            // Equality and the hash code depend on the bank number alone.
            return obj is FirmwareBankResult other && this.BankNumber == other.BankNumber;
        }

        public override int GetHashCode()
        {
            return this.BankNumber.GetHashCode();
        }
    }
}
