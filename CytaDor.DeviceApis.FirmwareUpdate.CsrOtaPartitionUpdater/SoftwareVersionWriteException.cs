/*
 * Thrown by Partition when writing the software version fails; it carries a fixed message and
 * keeps the original failure as the inner exception.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class SoftwareVersionWriteException : Exception
    {
        public SoftwareVersionWriteException(Exception innerException) :
            base("Unable to write software version", innerException)
        {
        }
    }
}
