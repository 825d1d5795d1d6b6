using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Thrown when an argument tha fails to validate.
    /// </summary>
    public class InvalidArgumentException : Exception
    {
        /// <summary>
        /// Holds the switch and the raw value that failed validation.
        /// </summary>
        public InvalidArgumentException(string usedSwitch, string argumentValue, string message) : base(message)
        {
            UsedSwitch = usedSwitch;
            ArgumentValue = argumentValue;
        }

        public string UsedSwitch { get; }

        public string ArgumentValue { get; }
    }
}
