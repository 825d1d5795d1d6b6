/*
 * Reports arguments that nothing matched; tokens are reduced to their Value strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.CommandLineParser
{
    public class UnknownArgumentException : Exception
    {
        internal UnknownArgumentException(IEnumerable<CommandLineToken> unknownTokens) : this(
            unknownTokens.Select(t => t.Value).ToArray())
        {
        }

        /// <summary>
        /// Names are joined with commas and no spaces, e.g. "-x" and "foo" give "...not known:
        /// -x,foo".
        /// </summary>
        internal UnknownArgumentException(string[] unknownArguments) : base(
            "The following arguments are not known: " + string.Join(",", unknownArguments))
        {
            UnknownArguments = unknownArguments;
        }

        public string[] UnknownArguments { get; }
    }
}
