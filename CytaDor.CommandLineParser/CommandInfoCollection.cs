/*
 * Holds the commands considered for one invocation and scores every one of them against the parsed
 * arguments for the selector.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.CommandLineParser
{
    internal class CommandInfoCollection<TExit> : IEnumerable<CommandInfo<TExit>>
    {
        private readonly IReadOnlyList<CommandInfo<TExit>> commandInfos;

        public CommandInfoCollection(IReadOnlyList<CommandInfo<TExit>> commandInfos)
        {
            this.commandInfos = commandInfos;
        }

        public CommandInfoCollection(params CommandInfo<TExit>[] commandInfos)
        {
            this.commandInfos = commandInfos;
        }

        public IEnumerator<CommandInfo<TExit>> GetEnumerator()
        {
            return commandInfos.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Lazy: each enumeration reruns every command's Matches, so the result should be
        /// materialized once, as the selector does with ToArray; results keep the list's order.
        /// </summary>
        internal IEnumerable<CommandLineMatch<TExit>> GetMatches(CommandLineArguments args)
        {
            return commandInfos.Select(c => c.Matches(args));
        }
    }
}
