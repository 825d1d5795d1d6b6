using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    ///     Thrown when a parameter is defined with invalid properties.
    /// </summary>
    public class InvalidParameterTypeException : Exception
    {
        /// <summary>
        /// The message names the parameter and the unsupported property type.
        /// </summary>
        internal InvalidParameterTypeException(Type invalidType, ParameterInfo parameter) : base(
            "The parameter " + parameter.Name + " does not support property type " + invalidType.Name)
        {
        }
    }
}
