/*
 * Picks the argument parser for a parameter from its metadata. Switches and enums get a new parser
 * on each call, while string and int parameters share one static instance each. Array parameters
 * are resolved by their element type, and any other type throws.
 */
using System;
using System.Collections.Generic;
using CytaDor.CommandLineParser.ParameterParsers;

namespace CytaDor.CommandLineParser.ArgumentParsers
{
    internal class ArgumentParserFactory
    {
        /// <summary>
        /// Holds the shared parsers, looked up by exact type, so types like long or bool (when not
        /// a switch) find no entry.
        /// </summary>
        private static readonly Dictionary<Type, ArgumentParser> parsers = new Dictionary<Type, ArgumentParser>
        {
            { typeof(string), new StringArgumentParser() },
            { typeof(int), new IntArgumentParser() },
        };

        public ArgumentParser GetParser(ParameterInfo parameter)
        {
            if (parameter.IsSwitch)
            {
                return new SwitchParser();
            }

            var type = parameter.PropertyType;
            // An int[] parameter resolves to the int parser, so each value is parsed on its own.
            if(parameter.IsArray)
            {
                type = type.GetElementType();
            }

            if (type.IsEnum)
            {
                return new EnumArgumentParser();
            }

            if (parsers.TryGetValue(type, out var parser))
            {
                return parser;
            }

            // The message names the parameter, not its type.
            throw new InvalidOperationException("Unsupported property type '" + parameter.Name + "'");
        }
    }
}
