using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Result of parsing a DATA1 VCP result
    /// </summary>
    public class BankInfoResult
    {
        /// <summary>
        /// Total number of banks found
        /// </summary>
        public byte BankCount { get; set; }

        /// <summary>
        /// List of firmware banks
        /// </summary>
        public IReadOnlyList<BankInfo> Banks { get; set; }

        /// <summary>
        /// Parses the Value hex string from a VCP DATA1 response
        /// </summary>
        /// <param name="value">The Value hex string from VCP response</param>
        /// <returns>Parsed bank information</returns>
        public static BankInfoResult Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value string cannot be null or whitespace", nameof(value));
            }

            // Four hex characters are the minimum because two bytes are needed: a reserved byte
            // and the bank count.
            if (value.Length < 4)
            {
                throw new ArgumentException($"Value string is too short. Expected at least 4 characters, got {value.Length}", nameof(value));
            }

            try
            {
                // Convert hex string to bytes
                var rawBytes = ConvertHexStringToBytes(value);

                if (rawBytes.Length < 2)
                {
                    throw new ArgumentException("Value must contain at least 2 bytes");
                }

                // Parse response structure
                // Byte 0: Reserved
                // Byte 1: Bank count
                byte bankCount = rawBytes[1];

                var banks = new List<BankInfo>();

                // Parse banks starting at offset 2
                int currentOffset = 2;

                // A bank count of zero yields an empty Banks list rather than an error.
                for (int i = 0; i < bankCount; i++)
                {
                    // Check if we have enough data for bank header (index + type)
                    if (currentOffset + 1 >= rawBytes.Length)
                    {
                        throw new ArgumentException($"Unexpected end of data while parsing bank {i + 1}");
                    }

                    // Each bank record starts with its index byte followed by its type byte. Both
                    // count toward the bank's data length below.
                    byte bankIndex = rawBytes[currentOffset];
                    byte bankTypeValue = rawBytes[currentOffset + 1];
                    var bankType = (BankType)bankTypeValue;

                    // Determine bank data length based on type
                    int bankDataLength;
                    // A bank's length depends on its type, so an unknown type must stop parsing.
                    // Without that length the start of the next bank cannot be found.
                    switch (bankType)
                    {
                        case BankType.Firmware:
                            bankDataLength = 18;
                            break;
                        case BankType.UPT:
                            bankDataLength = 15;
                            break;
                        default:
                            throw new ArgumentException($"Unknown bank type: 0x{bankTypeValue:X2}");
                    }

                    // Check if we have enough data for this bank's complete info
                    if (currentOffset + bankDataLength > rawBytes.Length)
                    {
                        throw new ArgumentException($"Insufficient data for bank {i + 1}. Expected {bankDataLength} bytes, but only {rawBytes.Length - currentOffset} available");
                    }

                    // Extract raw bank data
                    var bankData = new byte[bankDataLength];
                    // The copy starts at the bank's index byte, so bankData[0] is the index and
                    // bankData[1] the type. The offsets read below count from the start of the
                    // bank, not from the start of the value.
                    Array.Copy(rawBytes, currentOffset, bankData, 0, bankDataLength);

                    // Parse version from bank data
                    // - Product number: Big nibble of data[2]
                    // - Major version: Big nibble of data[3]
                    // - Minor version: Big nibble of data[4]
                    // - Patch version: Small nibble of data[8] (high) and small nibble of data[4] (low)

                    byte productNumberByte = bankData[2];
                    byte majorByte = bankData[3];
                    byte minorByte = bankData[4];
                    byte patchByte1 = bankData[8];

                    // Extract nibbles
                    byte productNumberNibble = (byte)(productNumberByte >> 4);
                    // Only the high nibble is kept. For example, bankData[3] = 0x51 gives Major 5.
                    byte majorNibble = (byte)(majorByte >> 4);
                    byte minorNibble = (byte)(minorByte >> 4);
                    byte patchSmallNibble = (byte)(minorByte & 0x0F);
                    byte patchLowNibble = (byte)(patchByte1 & 0x0F);

                    // Patch is formed by concatenating the two nibbles
                    byte patchValue = (byte)((patchLowNibble << 4) | patchSmallNibble);

                    // ProductId gets the same nibble as ProductNumber. BuildId, Platform,
                    // ImageType, VersionType and Revision stay at their defaults. Because Equals
                    // compares every field, such a version can differ from one parsed by
                    // ParseVersionIdHex with the same numbers.
                    var firmwareVersion = new FirmwareVersion
                    {
                        ProductNumber = productNumberNibble,
                        ProductId = productNumberNibble,
                        Major = majorNibble,
                        Minor = minorNibble,
                        Patch = patchValue
                    };

                    // Create bank info
                    banks.Add(new BankInfo
                    {
                        BankIndex = bankIndex,
                        BankType = bankType,
                        FirmwareVersion = firmwareVersion,
                        RawData = bankData
                    });

                    // Move to next bank
                    currentOffset += bankDataLength;
                }

                // On success BankCount always equals Banks.Count, because every declared bank had
                // to parse. Bytes after the last bank are ignored.
                return new BankInfoResult
                {
                    BankCount = bankCount,
                    Banks = banks.AsReadOnly()
                };
            }
            catch (Exception ex) when (ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                // FormatException from non-hex characters and the ArgumentExceptions thrown above
                // are all rewrapped. Callers therefore see a single ArgumentException type, with
                // the original as the inner exception.
                throw new ArgumentException($"Failed to parse bank info from value string: {ex.Message}", nameof(value), ex);
            }
        }

        /// <summary>
        /// Tries to parse the Value hex string from a VCP DATA1 response
        /// </summary>
        /// <param name="value">The Value hex string from VCP response</param>
        /// <param name="result">The parsed bank information if successful, null otherwise</param>
        /// <returns>True if parsing succeeded, false otherwise</returns>
        public static bool TryParse(string value, out BankInfoResult? result)
        {
            result = null;

            // These checks mirror Parse, so common bad input returns false without the cost of
            // throwing.
            if (string.IsNullOrWhiteSpace(value) || value.Length < 4)
            {
                return false;
            }

            try
            {
                result = Parse(value);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Converts a hex string to a byte array
        /// </summary>
        private static byte[] ConvertHexStringToBytes(string hex)
        {
            if (hex.Length % 2 != 0)
            {
                throw new ArgumentException("Hex string must have an even number of characters");
            }

            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each pair of characters becomes one byte. For example, "0A02" gives { 0x0A, 0x02
                // }.
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }

            return bytes;
        }

        public override string ToString()
        {
            return $"{this.BankCount} Banks: {string.Join(", ", this.Banks)}";
        }
    }
}
