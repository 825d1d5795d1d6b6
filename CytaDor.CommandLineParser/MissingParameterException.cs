using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Thrown when a parameter is required but missing.
    /// </summary>
    public abstract class MissingParameterException : Exception
    {
        /// <summary>
        /// Internal constructor, so only the library creates the subclasses.
        /// </summary>
        internal MissingParameterException(string message) : base(message)
        {
        }
    }
}
