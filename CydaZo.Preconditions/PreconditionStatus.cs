/*
 * Holds the final result of a precondition check: the exit codes of every failed precondition. An
 * empty list means nothing failed, and Ok builds that empty result.
 */
using System.Collections.Generic;

namespace CydaZo.Preconditions
{
    public class PreconditionStatus
    {
        public PreconditionStatus(IReadOnlyList<ExitCode> failingPreconditions)
        {
            FailingPreconditions = failingPreconditions;
        }

        internal static PreconditionStatus Ok() => new PreconditionStatus(new ExitCode[] { });

        public IReadOnlyList<ExitCode> FailingPreconditions { get; }
    }
}
