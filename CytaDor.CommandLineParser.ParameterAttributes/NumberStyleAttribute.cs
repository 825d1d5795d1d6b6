/*
 * Carries the NumberStyles used to parse a property's number, plus a display name for that style.
 */
using System;
using System.Globalization;
using CytaDor.CommandLineParser.Utilities;

namespace CytaDor.CommandLineParser.ParameterAttributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public class NumberStyleAttribute : Attribute
    {
        public NumberStyleAttribute(NumberStyles numberStyles)
        {
            NumberStyles = numberStyles;
        }

        public NumberStyles NumberStyles { get; }
        /// <summary>
        /// Only the exact HexNumber combination shows as "hex". Other styles use the enum text,
        /// e.g. "Integer".
        /// </summary>
        public string Name => NumberStyles == NumberStyles.HexNumber ? "hex" : NumberStyles.ToString();
    }
}
