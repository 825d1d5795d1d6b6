/*
 * Exception with a fixed message for a partition image that cannot be found; it carries no file
 * name.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class PartitionFileNotFoundException : Exception
    {
        public PartitionFileNotFoundException() : base("Partition file not found")
        {
        }
    }
}
