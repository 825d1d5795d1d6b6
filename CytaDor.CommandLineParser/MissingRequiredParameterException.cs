/*
 * Reports a required parameter absent from the arguments; the message names the parameter and
 * Attribute keeps its definition for callers.
 */
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    public class MissingRequiredParameterException : MissingParameterException
    {
        internal MissingRequiredParameterException(ParameterAttribute attribute, string parameterName) : base("The required parameter '" + parameterName + "' is missing")
        {
            Attribute = attribute;
        }

        public ParameterAttribute Attribute { get; }
    }
}
