/*
 * Holds the precondition codes that were not met. The constructors filter out ReadyForUpdate and
 * copy the rest into an array, so an empty array means the device is ready. Merge never changes
 * the instance; it returns a new one with duplicates removed. Has and TryGetFirst query the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class ProtocolPreconditionStatus
    {
        /// <summary>
        /// An empty list, so ReadForUpdate is true and TryGetFirst returns false.
        /// </summary>
        public static ProtocolPreconditionStatus Ok()
        {
            return new ProtocolPreconditionStatus(Array.Empty<PreconditionStatusCode>());
        }

        /// <summary>
        /// Create an instance with one or more precondition statuses that was not met(missing).
        /// The ReadyForUpdate status should be included if all
        /// conditions (missingPreconditions) are satisfied.
        /// </summary>
        /// <param name="missingPreconditions">Missing preconditions</param>
        public ProtocolPreconditionStatus(IEnumerable<PreconditionStatusCode> missingPreconditions)
        {
            // Dropping ReadyForUpdate means a list holding only that code still counts as ready.
            // ToArray copies, so later changes to the source list do not reach this instance.
            MissingPreconditions = missingPreconditions.Where(m => m != PreconditionStatusCode.ReadyForUpdate).ToArray();
        }

        /// <summary>
        /// The cast selects the IEnumerable overload instead of calling this constructor again.
        /// </summary>
        public ProtocolPreconditionStatus(params PreconditionStatusCode[] missingPreconditions) : this((IEnumerable<PreconditionStatusCode>) missingPreconditions)
        {
        }

        public static ProtocolPreconditionStatus Merge(params ProtocolPreconditionStatus[] statuses)
        {
            // Removes duplicates across inputs: for example, statuses {A, B} and {B, C} merge into
            // A, B and C.
            return new ProtocolPreconditionStatus(statuses.SelectMany(s => s.MissingPreconditions).Distinct());
        }

        public ProtocolPreconditionStatus Merge(IEnumerable<PreconditionStatusCode> missingPreconditions)
        {
            return new ProtocolPreconditionStatus(MissingPreconditions.Concat(missingPreconditions).Distinct());
        }
        
        public ProtocolPreconditionStatus Merge(params PreconditionStatusCode[] missingPreconditions)
        {
            return Merge((IEnumerable<PreconditionStatusCode>) missingPreconditions);
        }

        public PreconditionStatusCode[] MissingPreconditions { get; }
        public bool ReadForUpdate => MissingPreconditions.Length == 0;

        public bool Has(PreconditionStatusCode statusCode)
        {
            return MissingPreconditions.Contains(statusCode);
        }

        /// <summary>
        /// On an empty list it returns false and sets the out value to ReadyForUpdate as a
        /// placeholder; otherwise it returns the first code as stored.
        /// </summary>
        public bool TryGetFirst(out PreconditionStatusCode firstMissingPrecondition)
        {
            if (MissingPreconditions.Length == 0)
            {
                firstMissingPrecondition = PreconditionStatusCode.ReadyForUpdate;
                return false;
            }

            firstMissingPrecondition = MissingPreconditions[0];
            return true;
        }
    }
}
