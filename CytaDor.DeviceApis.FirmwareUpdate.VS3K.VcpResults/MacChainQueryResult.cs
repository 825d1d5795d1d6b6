using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Represents the parsed MAC addresses from the Value portion of a VCP query response
    /// </summary>
    public class MacChainQueryResult
    {
        /// <summary>
        /// The minimum length 34 equals the FOR start 22 plus 12, so both MACs lie inside the
        /// value. Characters 0-5, 18-21 and anything past 33 are ignored.
        /// </summary>
        private const int MINIMUM_VALUE_LENGTH = 34;
        private const int COR_MAC_START_INDEX = 6;
        private const int FOR_MAC_START_INDEX = 22;
        private const int MAC_ADDRESS_LENGTH = 12;

        /// <summary>
        /// Gets the Center of Room (COR) MAC address
        /// </summary>
        public MacAddress CenterOfRoom { get; }

        /// <summary>
        /// Gets the Front of Room (FOR) MAC address
        /// </summary>
        public MacAddress FrontOfRoom { get; }

        /// <summary>
        /// Initializes a new instance of the MacChainQueryResult class
        /// </summary>
        /// <param name="centerOfRoom">The Center of Room MAC address</param>
        /// <param name="frontOfRoom">The Front of Room MAC address</param>
        private MacChainQueryResult(MacAddress centerOfRoom, MacAddress frontOfRoom)
        {
            CenterOfRoom = centerOfRoom;
            FrontOfRoom = frontOfRoom;
        }

        /// <summary>
        /// Parses the Value portion of a VcpResult from a VCP query command
        /// Format: hex string where:
        /// - COR MAC: positions 6-17
        /// - FOR MAC: positions 22-33
        /// </summary>
        /// <param name="value">The Value portion of a VcpResult from CenterOfRoom or FrontOfRoom query</param>
        /// <returns>The parsed MacChainQueryResult containing COR and FOR MAC addresses</returns>
        /// <exception cref="ArgumentException">If the value is null, empty, or not valid hex format</exception>
        public static MacChainQueryResult Parse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException("Value cannot be null or whitespace", nameof(value));
            }

            if (value.Length < MINIMUM_VALUE_LENGTH)
            {
                throw new ArgumentException($"Value is too short. Expected at least {MINIMUM_VALUE_LENGTH} characters, got {value.Length}", nameof(value));
            }

            try
            {
                // COR MAC: positions 6 to 17 (12 hex characters) - 0-indexed
                // FOR MAC: positions 22 to 33 (12 hex characters) - 0-indexed
                string corMacHexString = value.Substring(COR_MAC_START_INDEX, MAC_ADDRESS_LENGTH);
                string forMacHexString = value.Substring(FOR_MAC_START_INDEX, MAC_ADDRESS_LENGTH);

                var centerOfRoomMac = MacAddress.Parse(corMacHexString);
                var frontOfRoomMac = MacAddress.Parse(forMacHexString);

                return new MacChainQueryResult(centerOfRoomMac, frontOfRoomMac);
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException)
            {
                // The underlying error is kept as the inner exception; callers only see
                // ArgumentException.
                throw new ArgumentException($"Failed to parse MAC addresses from value", nameof(value), ex);
            }
        }

        /// <summary>
        /// Tries to parse the Value portion of a VcpResult from a VCP query command
        /// </summary>
        /// <param name="value">The Value portion of a VcpResult from CenterOfRoom or FrontOfRoom query</param>
        /// <param name="result">The parsed MacChainQueryResult if successful, null otherwise</param>
        /// <returns>True if parsing succeeded, false otherwise</returns>
        public static bool TryParse(string value, out MacChainQueryResult? result)
        {
            result = null;

            if (string.IsNullOrWhiteSpace(value) || value.Length < MINIMUM_VALUE_LENGTH)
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
    }
}
