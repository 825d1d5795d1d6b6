/*
 * Parses the token after a matched switch into an enum value and marks that token as used.
 * Matching is case-insensitive, so "red" parses to Red. Numeric text is accepted by Enum.Parse as
 * well. Any parse error is turned into an InvalidArgumentException.
 */
using System;

namespace CytaDor.CommandLineParser.ParameterParsers
{
    internal class EnumArgumentParser : ArgumentParser
    {
        public object ParseParameter(ParameterInfo parameter, ArgumentMatch match, CommandLineArguments args)
        {
            if (match.Index == args.Count - 1)
            {
                throw new MissingArgumentException(match.UsedSwitch, parameter.Attribute);
            }

            string value = args.Use(match.Index + 1);
            // An array parameter parses one element of its element type.
            var enumType = parameter.IsArray ? parameter.PropertyType.GetElementType() : parameter.PropertyType;

            try
            {
                return Enum.Parse(enumType, value, true);
            }
            catch
            {
                throw new InvalidArgumentException(match.UsedSwitch, value, "The value is not valid for " + parameter.Name);
            }
        }
    }
}
