/*
 * Reports, as a firmware update precondition failure, that an updater could not be created,
 * passing along the underlying exception.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Preconditions
{
    public class FirmwareUpdaterCreationException : FirmwareUpdatePreconditionException
    {
        /// <summary>
        /// The message is fixed, so only the inner exception differs between instances.
        /// </summary>
        public FirmwareUpdaterCreationException(Exception inner) : base("Unable to create updater", inner)
        {
        }
    }
}
