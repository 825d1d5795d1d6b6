/*
 * Records how one command's parameters fared against the arguments, from which the selector
 * decides an exact match or ranks partial ones.
 */
using System;

namespace CytaDor.CommandLineParser
{
    internal class CommandLineMatch<TExit>
    {
        public CommandLineMatch(CommandInfo<TExit> command, int requiredParameters, int matchedRequiredParameters,
            int matchedParameters)
        {
            this.Command = command;
            RequiredParameters = requiredParameters;
            MatchedRequiredParameters = matchedRequiredParameters;
            MatchedParameters = matchedParameters;
        }

        public CommandInfo<TExit> Command { get; }

        public int RequiredParameters { get; }
        public int MatchedRequiredParameters { get; }

        public int MatchedParameters { get; }

        public bool IsMatch => MatchedParameters > 0 && RequiredParameters == MatchedRequiredParameters;

        /// <summary>
        /// Fraction of required parameters left unmatched, lower being better: 4 required with 3
        /// matched gives 0.25; zero required gives 0/0, which is NaN.
        /// </summary>
        public double Score => Math.Abs(((double) MatchedRequiredParameters - RequiredParameters) / RequiredParameters);
    }
}
