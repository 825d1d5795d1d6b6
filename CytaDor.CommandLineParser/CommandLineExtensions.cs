using System;
using CytaDor.CommandLineParser.Commands;

namespace CytaDor.CommandLineParser
{
    public static class CommandLineExtensions
    {
        /// <summary>
        /// Adds a function as a command.
        /// </summary>
        /// <param name="commandLine">The command line to add the command to.</param>
        /// <param name="commandFunction">The function to execute.</param>
        /// <param name="switches">The switches that select the command.</param>
        public static CommandLine<TExit> AddCommand<TExit>(this CommandLine<TExit> commandLine, Func<TExit> commandFunction, params string[] switches)
        {
            // The function is wrapped as a parameterless command selected by the given switches.
            return commandLine.AddCommand(new FunctionCommand<TExit>(commandFunction), switches);
        }

        /// <summary>
        /// Adds a command for displaying the application version. Provided switches are '--version' and '/version'.
        /// </summary>
        /// <param name="commandLine">The command line to add the command to.</param>
        public static CommandLine<TExit> AddVersionCommand<TExit>(this CommandLine<TExit> commandLine)
        {
            // Uses the exit code 0 cast, which works only when TExit is int.
            return AddVersionCommand(commandLine, ExitCode.Success<TExit>);
        }

        /// <summary>
        ///  Adds a command for displaying the application version. Provided switches are '--version' and '/version'.
        /// </summary>
        /// <param name="commandLine">The command line to add the command to.</param>
        /// <param name="exitCodeProvider">A function that provides the exit code of the command.</param>
        public static CommandLine<TExit> AddVersionCommand<TExit>(this CommandLine<TExit> commandLine,
            Func<TExit> exitCodeProvider)
        {
            // A new VersionCommand is built when the command is first created.
            return commandLine.AddCommand(() => new VersionCommand<TExit>(exitCodeProvider));
        }
    }
}
