/*
 * Exposes only the exit codes of a PreconditionStatus to the formatters. ExitCodes is also the
 * only public property that JSON serialization sees.
 */
using CydaZo.Preconditions;
using System.Collections.Generic;

namespace CydaZo.View.Preconditions
{
    public class PreconditionStatusView
    {
        private readonly PreconditionStatus status;

        public PreconditionStatusView(PreconditionStatus status)
        {
            this.status = status;
        }

        public IReadOnlyList<ExitCode> ExitCodes => status.FailingPreconditions;
    }
}
