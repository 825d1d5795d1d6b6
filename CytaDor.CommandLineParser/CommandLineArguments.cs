/*
 * Keeps the arguments as indexed tokens that each carry a Matched flag, so once a parameter or
 * selector claims a token, later matching through Matches or UnmatchedTokens skips it. Matching
 * therefore depends on call order: the first parameter to match a token consumes it, while indexes
 * keep referring to the original argument positions.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaDor.CommandLineParser.ParameterAttributes;

namespace CytaDor.CommandLineParser
{
    public class CommandLineArguments : IEnumerable<string>
    {
        private static readonly CommandLineArguments Empty = new CommandLineArguments(new string[0]);

        private readonly IReadOnlyList<CommandLineToken> args;

        private CommandLineArguments(IEnumerable<string> args)
        {
            // Each token records its position before any filtering, so ArgumentMatch indexes can
            // be passed back to Use.
            this.args = args.Select((a, i) => new CommandLineToken(a, i)).ToList();
        }

        /// <summary>
        ///     Constructs a CommandLineArguments from the provided args. Leading and trailing '-' characters are trimmed
        ///     from each argument.
        /// </summary>
        /// <param name="args">The command line arguments.</param>
        public static CommandLineArguments From(string[] args)
        {
            if (args != null && args.Any())
            {
                // Trimming removes every leading and trailing dash, so '--name' and '-name-' both
                // become 'name'.
                return new CommandLineArguments(args.Select(arg => arg.Trim('-')).ToArray());
            }

            // Null and empty input both get the shared Empty instance, which has no tokens to
            // mark.
            return Empty;
        }

        public static implicit operator CommandLineArguments(string[] args)
        {
            return From(args);
        }

        public int Count => args.Count;

        public IEnumerable<CommandLineToken> UnmatchedTokens => args.Where(a => !a.Matched);

        /// <summary>
        /// Returns the argument at the given index and marks the argument as matched.
        /// </summary>
        /// <param name="index">The argument index.</param>
        public string Use(int index)
        {
            var arg = args[index];
            arg.Matched = true;
            return arg.Value;
        }

        public IReadOnlyList<ArgumentMatch> Matches(ParameterAttribute arg)
        {
            var matches = new List<ArgumentMatch>();

            // Tokens are flagged as the loop goes, so one parameter collects every unclaimed
            // occurrence and a later parameter sees none of them.
            foreach (var token in UnmatchedTokens)
            {
                var match = arg.Match(token.Value);
                if (match.Matches)
                {
                    token.Matched = true;
                    var argMatch = new ArgumentMatch(token.Index, match.UsedSwitch);
                    matches.Add(argMatch);   
                }
            }

            return matches;
        }

        public IEnumerator<string> GetEnumerator()
        {
            return args.Select(a => a.Value).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void MarkUsed(IParameterInfo parameter)
        {
            foreach (var arg in args)
            {
                // Only the first matching token is flagged, and tokens already marked matched are
                // still considered.
                if (parameter.GetMatch(arg.Value).Matches)
                {
                    arg.Matched = true;
                    break;
                }
            }
        }
    }
}
