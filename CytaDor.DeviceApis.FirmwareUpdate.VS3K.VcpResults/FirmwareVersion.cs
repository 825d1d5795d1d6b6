using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents a firmware version for VS3K devices
    /// </summary>
    public class FirmwareVersion
    {
        public static FirmwareVersion CreateErasedFirmwareVersion()
        {
            // ProductNumber and all other fields also stay zero. The erased version therefore
            // equals a default-constructed FirmwareVersion.
            return new FirmwareVersion
            {
                // Set major, minor, patch to 0, since this is an erased firmware version
                Major = 0,
                Minor = 0,
                Patch = 0
            };
        }

        /// <summary>
        /// Product number of the device this firmware version came from
        /// </summary>
        public byte ProductNumber { get; set; }

        /// <summary>
        /// Gets or sets the major version number
        /// </summary>
        public byte Major { get; set; }

        /// <summary>
        /// Gets or sets the minor version number
        /// </summary>
        public byte Minor { get; set; }

        /// <summary>
        /// Gets or sets the patch version number
        /// </summary>
        public byte Patch { get; set; }

        /// <summary>
        /// Product ID
        /// </summary>
        public byte ProductId { get; set; }

        /// <summary>
        /// Build ID
        /// </summary>
        public byte BuildId { get; set; }

        /// <summary>
        /// Platform (bit 1 = PatchHi present)
        /// </summary>
        public byte Platform { get; set; }

        public bool HasExtendedPatch => (Platform & 0x02) != 0;  // PatchHi present if bit 1 is set

        /// <summary>
        /// Firmware image type (OperationalApplication or RomWaitState)
        /// </summary>
        public FirmwareImageType ImageType { get; set; }

        /// <summary>
        /// Firmware version type
        /// </summary>
        public FirmwareVersionType VersionType { get; set; }

        /// <summary>
        /// Revision number (0-31)
        /// </summary>
        public byte Revision { get; set; }

        public override bool Equals(object? obj)
        {
            if (obj is not FirmwareVersion other)
                return false;

            // All ten fields take part in equality. Two versions that print the same
            // Major.Minor.Patch can still be unequal when BuildId, Platform or the type fields
            // differ.
            return this.ProductNumber == other.ProductNumber &&
                   this.Major == other.Major &&
                   this.Minor == other.Minor &&
                   this.Patch == other.Patch &&
                   this.ProductId == other.ProductId &&
                   this.BuildId == other.BuildId &&
                   this.Platform == other.Platform &&
                   this.ImageType == other.ImageType &&
                   this.VersionType == other.VersionType &&
                   this.Revision == other.Revision;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The unchecked block lets the multiply-and-add wrap on overflow instead of
                // throwing.
                return (((((((((17 * 23 + this.ProductNumber.GetHashCode()) * 23 + this.Major.GetHashCode()) * 23 + this.Minor.GetHashCode()) * 23 + this.Patch.GetHashCode()) * 23 + this.ProductId.GetHashCode()) * 23 + this.BuildId.GetHashCode()) * 23 + this.Platform.GetHashCode()) * 23 + this.ImageType.GetHashCode()) * 23 + this.VersionType.GetHashCode()) * 23 + this.Revision.GetHashCode();
            }
        }

        public static bool operator ==(FirmwareVersion? left, FirmwareVersion? right)
        {
            // Two nulls are equal, and a null is never equal to a non-null version.
            if (ReferenceEquals(left, right)) return true;
            if (left is null || right is null) return false;
            return left.Equals(right);
        }

        public static bool operator !=(FirmwareVersion? left, FirmwareVersion? right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Returns the firmware version as a string in "Major.Minor.Patch" format
        /// </summary>
        /// <returns>Formatted version string</returns>
        public override string ToString()
        {
            // Product number and the other fields are omitted, so unequal versions can produce the
            // same text.
            return $"{Major}.{Minor}.{Patch}";
        }

        /// <summary>
        /// Returns the firmware version as a string with product number included
        /// </summary>
        /// <returns>Formatted version string including product number</returns>
        public string ToFullString()
        {
            return $"Product {this.ProductNumber:X} - {Major}.{Minor}.{Patch}";
        }

        /// <summary>
        /// Parses a firmware version string in "Major.Minor.Patch" format
        /// </summary>
        /// <param name="versionString">Version string like "13.5.2"</param>
        /// <param name="productNumber">Product number (optional, default is 13)</param>
        /// <returns>Parsed FirmwareVersion</returns>
        /// <exception cref="ArgumentException">If version string is not in correct format</exception>
        public static FirmwareVersion Parse(string versionString, byte productNumber = 13)
        {
            if (string.IsNullOrWhiteSpace(versionString))
            {
                throw new ArgumentException("Version string cannot be null or whitespace", nameof(versionString));
            }

            var parts = versionString.Split('.');
            if (parts.Length != 3)
            {
                throw new ArgumentException($"Version string must have 3 parts (Major.Minor.Patch), got: {versionString}", nameof(versionString));
            }

            if (!byte.TryParse(parts[0], out var major))
            {
                throw new ArgumentException($"Invalid major version: {parts[0]}", nameof(versionString));
            }

            if (!byte.TryParse(parts[1], out var minor))
            {
                throw new ArgumentException($"Invalid minor version: {parts[1]}", nameof(versionString));
            }

            if (!byte.TryParse(parts[2], out var patch))
            {
                throw new ArgumentException($"Invalid patch version: {parts[2]}", nameof(versionString));
            }

            return new FirmwareVersion
            {
                ProductNumber = productNumber,
                ProductId = productNumber,
                Major = major,
                Minor = minor,
                Patch = patch
            };
        }

        /// <summary>
        /// Parses a VersionID from its hex representation (only the first 16 hex characters are used)
        /// </summary>
        /// <param name="value">Hex string to parse</param>
        /// <returns>FirmwareVersion instance</returns>
        /// <exception cref="ArgumentException">If the value is empty, too short or contains non-hex characters</exception>
        public static FirmwareVersion ParseVersionIdHex(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("VersionID value cannot be null or whitespace", nameof(value));
            }

            if (value.Length < 16)
            {
                throw new ArgumentException($"VersionID value must be at least 8 bytes (16 hex chars), got: {value}", nameof(value));
            }

            // Convert the first 16 hex characters to nibble values
            string hexString = value.Substring(0, 16);
            // Each entry holds one nibble from 0 to 15, not a full byte. Characters from the
            // seventeenth onward are never examined.
            byte[] bytes = new byte[16];

            for (int i = 0; i < 16; i++)
            {
                char c = hexString[i];
                bytes[i] = c switch
                {
                    >= '0' and <= '9' => (byte)(c - '0'),
                    >= 'A' and <= 'F' => (byte)(c - 'A' + 10),
                    >= 'a' and <= 'f' => (byte)(c - 'a' + 10),
                    _ => throw new ArgumentException($"Invalid hex character '{c}' at position {i}", nameof(value))
                };
            }

            // Nibble 0: lower part of product number
            byte productNumber = bytes[0];

            // Nibbles 1-2: Major version
            byte major = (byte)((bytes[1] << 4) | bytes[2]);

            // Nibbles 3-4: Minor version
            byte minor = (byte)((bytes[3] << 4) | bytes[4]);

            // Nibble 5: low part of patch
            byte patchLsb = bytes[5];

            // Nibble 6: Build ID
            byte buildId = bytes[6];

            // Nibble 7: Platform (determines whether the high part of patch is present)
            byte platform = bytes[7];

            // Nibble 12: upper part of product number
            // Nibble 13: high part of patch (if available)
            // Nibbles 14-15: ImageType, VersionType and Revision
            byte productIdAndPatchMsb = bytes[12];
            byte patchMsb = bytes[13];
            byte imageTypeAndVersionInfo = (byte)((bytes[14] << 4) | bytes[15]);

            byte patch;
            // Example: with Platform 0x2, patchLsb 0x3 and patchMsb 0x1, patch is 0x13 (19). With
            // bit 1 clear, patch is 3.
            if ((platform & 0x02) != 0)
            {
                // Platform has PatchHi present - combine both parts
                patch = (byte)((patchMsb << 4) | patchLsb);
            }
            else
            {
                // Platform doesn't have PatchHi - only the low part
                patch = patchLsb;
            }

            // Bit 0: ImageType
            // Bits 1-2: VersionType
            // Bits 3-7: Revision
            var imageType = (imageTypeAndVersionInfo & 0x01) == 0
                ? FirmwareImageType.OperationalApplication
                : FirmwareImageType.RomWaitState;

            // Example: an info byte of 0x2B (0010 1011) gives ImageType RomWaitState (bit 0 set),
            // VersionType 1 (bits 1-2 are 01) and Revision 5 (0x2B >> 3).
            var versionType = (FirmwareVersionType)((imageTypeAndVersionInfo >> 1) & 0x03);

            byte revision = (byte)((imageTypeAndVersionInfo >> 3) & 0x1F);

            // Nibble 12 forms the high half and nibble 0 the low half. For example, nibbles 0x1
            // and 0x3 give 0x13.
            byte combinedProductNumber = (byte)(productIdAndPatchMsb << 4 | productNumber);

            return new FirmwareVersion
            {
                ProductNumber = combinedProductNumber,
                ProductId = combinedProductNumber,
                Major = major,
                Minor = minor,
                Patch = patch,
                BuildId = buildId,
                Platform = platform,
                ImageType = imageType,
                VersionType = versionType,
                Revision = revision
            };
        }

        /// <summary>
        /// Tries to parse a firmware version string in "Major.Minor.Patch" format
        /// </summary>
        /// <param name="versionString">Version string like "13.5.2"</param>
        /// <param name="version">Parsed FirmwareVersion if successful</param>
        /// <param name="productNumber">Product number (optional, default is 13)</param>
        /// <returns>True if parsing succeeded, False otherwise</returns>
        public static bool TryParse(string versionString, out FirmwareVersion? version, byte productNumber = 13)
        {
            try
            {
                version = Parse(versionString, productNumber);
                return true;
            }
            catch
            {
                version = null;
                return false;
            }
        }
    }
}
