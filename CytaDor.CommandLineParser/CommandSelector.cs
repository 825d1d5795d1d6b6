/*
 * Picks the command for the arguments: a single exact match wins, several exact matches throw, and
 * with none the lowest partial score is used if it stays below the threshold.
 */
using System.Linq;

namespace CytaDor.CommandLineParser
{
    internal class CommandSelector<TExit>
    {
        private const double BestMatchThreshold = 0.8;

        private readonly CommandInfoCollection<TExit> commands;

        public CommandSelector(CommandInfoCollection<TExit> commands)
        {
            this.commands = commands;
        }
        
        public CommandInfo<TExit> SelectCommand(CommandLineArguments args)
        {
            if (args == null)
                return null;

            var matches = commands.GetMatches(args).ToArray();

            if (!matches.Any())
                return null;

            var matchedCommands = matches.Where(m => m.IsMatch).ToList();

            switch (matchedCommands.Count)
            {
                case 0:
                    return FindBestMatch(matches, args);
                case 1:
                    return matchedCommands.Single().Command;
                default:
                    throw new AmbiguousCommandException();
            }
        }

        private CommandInfo<TExit> FindBestMatch(CommandLineMatch<TExit>[] matches, CommandLineArguments args)
        {
            // Sorting by IsNaN puts real scores before NaN ones, then ascending; scores 0.5 and
            // NaN pick 0.5, while a best of 0.9 or NaN fails the check below and yields null.
            var bestMatch = matches.OrderBy(m => double.IsNaN(m.Score)).ThenBy(m => m.Score).First();

            if (!(bestMatch.Score < BestMatchThreshold))
                return null;

            return bestMatch.Command;
        }
    }
}
