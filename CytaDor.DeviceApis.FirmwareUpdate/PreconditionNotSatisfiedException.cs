/*
 * Carries the PreconditionStatusCode that failed, so callers can branch on MissingPrecondition
 * instead of parsing the message; the one-argument constructor supplies a generic message.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class PreconditionNotSatisfiedException : Exception
    {
        public PreconditionNotSatisfiedException(PreconditionStatusCode missingPrecondition) : this(missingPrecondition, "Precondition not satisfied")
        {
            
        }
        public PreconditionNotSatisfiedException(PreconditionStatusCode missingPrecondition, string message) : base(message)
        {
            MissingPrecondition = missingPrecondition;
        }

        public PreconditionNotSatisfiedException(PreconditionStatusCode missingPrecondition, string message, Exception innerException) : base(message, innerException)
        {
            MissingPrecondition = missingPrecondition;
        }

        /// <summary>
        /// Set by every constructor and read-only afterwards.
        /// </summary>
        public PreconditionStatusCode MissingPrecondition { get; }
    }
}
