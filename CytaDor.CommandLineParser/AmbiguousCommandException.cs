/*
 * Signals that more than one registered command fully matched the given arguments.
 */
using System;

namespace CytaDor.CommandLineParser
{
    public class AmbiguousCommandException : Exception
    {
        public AmbiguousCommandException()
        {
        }
    }
}
