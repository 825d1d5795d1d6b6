/*
 * Reports that a command type could not be instantiated, carrying the explanation.
 */
using System;

namespace CytaDor.CommandLineParser
{
    public class CommandCreationException : Exception
    {
        public CommandCreationException(string message) : base(message)
        {
        }
    }
}
