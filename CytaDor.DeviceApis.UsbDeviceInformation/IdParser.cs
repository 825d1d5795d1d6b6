using System;
using System.Globalization;
using System.Linq;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    internal static class IdParser
    {
        /// <summary>
        /// Parse a usb device product id from a string.
        /// 
        /// A value starting with 0x is interpreted to be hex, otherwise decimal.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static Option<int> Parse(string input)
        {
            // Null gives None instead of an exception, so callers must handle the empty result.
            if (input is null)
            {
                return Option<int>.None();
            }
            else if (input.StartsWith("0x"))
            {
                // trim the 0x and parse with hex flag explicitly
                input = input.Substring(2);

                return ParseHex(input);
            }
            else
            {
                // hex flag not specified
                return Option<int>.From(int.TryParse, input);
            }
        }

        public static Option<int> ParseHex(string input)
        {
            return Option<int>.From(TryParseHex, input);
        }

        /// <summary>
        /// HexNumber allows no prefix or sign; "4041" gives 16449, and eight digits above 7FFFFFFF
        /// give None.
        /// </summary>
        private static bool TryParseHex(string input, out int value)
        {
            return int.TryParse(input, NumberStyles.HexNumber, null, out value);
        }
    }
}
