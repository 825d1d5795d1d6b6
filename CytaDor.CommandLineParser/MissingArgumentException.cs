using System;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Thrown when the switch is provided but the argument value is not provided.
    /// </summary>
    public class MissingArgumentException : Exception
    {
        /// <summary>
        /// UsedSwitch appears in the message and is also exposed for callers.
        /// </summary>
        public MissingArgumentException(string usedSwitch, ParameterAttribute attribute) : base(
            "The argument for parameter '" + usedSwitch + "' is missing")
        {
            UsedSwitch = usedSwitch;
            Attribute = attribute;
        }

        public string UsedSwitch { get; }
        /// <summary>
        /// The attribute of the parameter whose value was absent.
        /// </summary>
        public ParameterAttribute Attribute { get; }
    }
}
