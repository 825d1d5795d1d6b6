/*
 * Collects missing precondition codes, added directly or produced by running check delegates, and
 * Build hands the list to ProtocolPreconditionStatus, which drops ReadyForUpdate and copies the
 * rest into an array.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class PreconditionStatusBuilder
    {
        private readonly List<PreconditionStatusCode> missingPreconditions = new List<PreconditionStatusCode>();

        public void Add(PreconditionStatusCode precondition)
        {
            missingPreconditions.Add(precondition);
        }

        /// <summary>
        /// The check runs at once; a null result means the condition holds and adds nothing.
        /// </summary>
        public void Add(Func<PreconditionStatusCode?> check)
        {
            var missingPrecondition = check();
            if (missingPrecondition != null)
            {
                Add(missingPrecondition.Value);
            }
        }

        /// <summary>
        /// Duplicates are kept, and Build does not remove them.
        /// </summary>
        public void AddRange(IEnumerable<PreconditionStatusCode> newMissingConditions)
        {
            missingPreconditions.AddRange(newMissingConditions);
        }

        public void AddRange(Func<IEnumerable<PreconditionStatusCode>> check)
        {
            var issues = check();
            AddRange(issues);
        }

        public ProtocolPreconditionStatus Build()
        {
            return new ProtocolPreconditionStatus(missingPreconditions);
        }
    }
}
