/*
 * Prints the entry assembly's version when -v/-version is given. Either way it returns the exit
 * value from the supplied provider, so printing never changes the result.
 */
using System;
using System.Reflection;

namespace CytaDor.CommandLineParser.Commands
{
    [CommandInfo("Print Version", Description = "Print the application version and exit")]
    internal class VersionCommand<TExit> : Command<TExit, VersionParameters>
    {
        private readonly Func<TExit> exitCodeProvider;

        public VersionCommand(Func<TExit> exitCodeProvider)
        {
            this.exitCodeProvider = exitCodeProvider;
        }

        public override TExit Invoke(VersionParameters p)
        {
            if (p.ShowVersion)
            {
                Console.WriteLine(Assembly.GetEntryAssembly().GetName().Version);
            }

            return exitCodeProvider();
        }
    }
}
