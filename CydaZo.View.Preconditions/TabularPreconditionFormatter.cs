/*
 * Renders the failing exit codes as a two-column table of code and description, or as the single
 * word OK when nothing failed.
 */
using System.Reflection;

namespace CydaZo.View.Preconditions
{
    internal class TabularPreconditionFormatter : IPreconditionFormatter
    {
        public string Format(PreconditionStatusView statusView)
        {
            if(statusView.ExitCodes.Count == 0)
            {
                return "OK";
            }
            // The first column goes through the generic Add overload, which prints the enum's
            // ToString text. The second column uses the string overload directly.
            var columns = new ColumnConfiguration<ExitCode>
            {
                { "Exit Code", e => e },
                { "Description", e => GetExitCodeDescription(e) }
            };
            return TablePrinter.PrintTable(statusView.ExitCodes, columns);
        }

        /// <summary>
        /// Finds the enum member by the name ToString gives and returns its DescriptionAttribute
        /// text. Each code shown therefore needs a named member that carries that attribute.
        /// </summary>
        private static string GetExitCodeDescription(ExitCode exitCode)
        {
            var member = typeof(ExitCode).GetMember(exitCode.ToString())[0];
            var attribute = member.GetCustomAttribute<System.ComponentModel.DescriptionAttribute>();
            return attribute.Description;
        }
    }
}
