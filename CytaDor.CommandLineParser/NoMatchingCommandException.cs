using System;

namespace CytaDor.CommandLineParser
{
    /// <summary>
    /// Thrown to indicate no commands matched the provided command line args.
    /// </summary>
    public class NoMatchingCommandException : Exception
    {
        /// <summary>
        /// Thrown when neither selection nor the default command produced a command.
        /// </summary>
        public NoMatchingCommandException(string[] args) : base("No commands match the provided arguments")
        {
            // These are the untrimmed arguments exactly as passed to InvokeAsync.
            Args = args;
        }

        public string[] Args { get; }
    }
}
