/*
 * Declares a per-partition update contract: a factory builds an IPartition from a device,
 * partition file and configuration, UpdateAsync returns statistics, and ProgressChanged reports
 * transferred bytes with a status and message.
 */
using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public delegate void PartitionProgressHandler(long bytesTransferred, FirmwareUpdateProgressStatus status, string message);


    public interface IPartition : IDisposable
    {
        event PartitionProgressHandler ProgressChanged;
        Task<PartitionUpdateStats> UpdateAsync();
    }

    public interface IPartitionFactory
    {
        IPartition CreatePartition(IGnpDevice device, PartitionFile partitionFile, ProtocolConfiguration configuration);
    }
}
