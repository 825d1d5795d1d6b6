/*
 * Parses the token after a matched switch as an int, using the invariant culture. A NumberStyle
 * attribute on the parameter decides the style. Without one, a "0x" prefix in any case switches to
 * hex: "0x1F" is cut to "1F" and gives 31. With the attribute set, the prefix is left in place.
 */
using System;
using System.Globalization;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.ParameterParsers
{
    internal class IntArgumentParser : ArgumentParser
    {
        public object ParseParameter(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args)
        {
            if (match.Index == args.Count - 1)
            {
                throw new MissingArgumentException(match.UsedSwitch, parameter.Attribute);
            }

            string value = args.Use(match.Index + 1);
            var numberStyles = NumberStyles.Integer;
            
            var numberFormatAttribute = parameter.GetAttribute<NumberStyleAttribute>();
            if(numberFormatAttribute != null)
            {
                numberStyles = numberFormatAttribute.NumberStyles;
            }
            else if (value.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                numberStyles = NumberStyles.HexNumber;
                // Hex parsing does not take the prefix, so it has to be removed first.
                value = value.Substring(2);
            }
            if(int.TryParse(value, numberStyles, CultureInfo.InvariantCulture, out var intValue))
            {
                return intValue;
            }

            throw new InvalidArgumentException(match.UsedSwitch, value, "The supplied argument cannot be parsed as an integer");
        }
    }
}
