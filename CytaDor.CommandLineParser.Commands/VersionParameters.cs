/*
 * Holds the required -v/-version flag read by the version command.
 */
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser.Commands
{
    internal class VersionParameters
    {
        [Switch("v", "version")]
        [Required]
        public bool ShowVersion { get; set; }
    }
}
