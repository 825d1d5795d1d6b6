/*
 * Result of one partition update; Partition sets BytesTransferred to the image file's size.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class PartitionUpdateStats
    {
        public long BytesTransferred { get; }

        public PartitionUpdateStats(long bytesTransferred)
        {
            BytesTransferred = bytesTransferred;
        }
    }
}
