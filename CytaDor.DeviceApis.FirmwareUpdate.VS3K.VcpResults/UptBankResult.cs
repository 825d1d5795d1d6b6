namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    using System;

    /// <summary>
    /// Parsed from the leading four hex characters of a VCP value string: two for IsActive, two for
    /// BankNumber.
    /// </summary>
    public class UptBankResult
    {
        /// <summary>
        /// Gets or sets whether this UPT bank itself is active.
        /// </summary>
        public byte IsActive { get; set; }

        /// <summary>
        /// Gets or sets the UPT bank number.
        /// </summary>
        public byte BankNumber { get; set; }

        /// <summary>
        /// Parses a VCP UPT Bank Info value string.
        /// </summary>
        /// <param name="value">The value string (e.g., "0006" representing IsActive and Bank Number)</param>
        /// <returns>Parsed UptBankResult.</returns>
        /// <exception cref="ArgumentException">Thrown when value is null, empty, or cannot be parsed.</exception>
        public static UptBankResult Parse(string value)
        {
            // Null, empty and whitespace-only input all fail here, before any length check.
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value string cannot be null or whitespace", nameof(value));
            }

            // Only the first four characters are read; anything after them is ignored, so "0006FF"
            // parses like "0006".
            if (value.Length < 4)
            {
                throw new ArgumentException(
                    $"Value string is too short. Expected at least 4 characters, got {value.Length}",
                    nameof(value));
            }

            try
            {
                // Each pair is read as base-16, so "0006" gives IsActive 0x00 and BankNumber 0x06,
                // and "0A1F" gives 0x0A and 0x1F.
                byte isActive = Convert.ToByte(value.Substring(0, 2), 16);
                byte bankNumber = Convert.ToByte(value.Substring(2, 2), 16);

                return new UptBankResult
                {
                    IsActive = isActive,
                    BankNumber = bankNumber
                };
            }
            catch (FormatException fex)
            {
                // Non-hex characters such as "00G6" land here and surface as ArgumentException,
                // keeping one exception type for callers.
                throw new ArgumentException(
                    $"Failed to parse UPT bank info from value string: {fex.Message}",
                    nameof(value),
                    fex);
            }
            catch (OverflowException oex)
            {
                throw new ArgumentException(
                    $"Failed to parse UPT bank info from value string: {oex.Message}",
                    nameof(value),
                    oex);
            }
        }

        /// <summary>
        /// Tries to parse a VCP UPT Bank Info value string.
        /// </summary>
        /// <param name="value">The value string to parse.</param>
        /// <param name="result">The parsed UptBankResult, or null if parsing failed.</param>
        /// <returns>True if parsing succeeded; otherwise, false.</returns>
        public static bool TryParse(string value, out UptBankResult result)
        {
            // Result is set to null first so every false return leaves it null.
            result = null;

            if (string.IsNullOrWhiteSpace(value) || value.Length < 4)
            {
                return false;
            }

            try
            {
                byte isActive = Convert.ToByte(value.Substring(0, 2), 16);
                byte bankNumber = Convert.ToByte(value.Substring(2, 2), 16);

                result = new UptBankResult
                {
                    IsActive = isActive,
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
            var activeStatus = IsActive != 0 ? "Active" : "Inactive";
            // BankNumber prints as two hex digits, so bank 10 shows as "0A" while Parse and
            // TryParse read the same two-digit hex.
            return $"UPT Bank {BankNumber:X2} ({activeStatus})";
        }

        public override bool Equals(object obj)
        {
            if (!(obj is UptBankResult other))
            {
                return false;
            }

            return IsActive == other.IsActive &&
                   BankNumber == other.BankNumber;
        }

        /// <summary>
        /// Combines both fields that Equals compares, so equal instances always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;
            hash = hash * 23 + IsActive.GetHashCode();
            hash = hash * 23 + BankNumber.GetHashCode();
            return hash;
        }
    }
}
