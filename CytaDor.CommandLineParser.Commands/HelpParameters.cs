/*
 * Holds help options: the -h/-help flag and exit codes to describe, which defaults to empty so
 * Invoke needs no null check.
 */
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Commands
{
    internal class HelpParameters
    {
        [Switch("h", "help")]
        [Required]
        public bool ShowHelp { get; set; }

        [Parameter("exitcode", Description = "Get a description of the specified exit code.")]
        public int[] ExitCodes { get; set; } = new int[0];
    }
}
