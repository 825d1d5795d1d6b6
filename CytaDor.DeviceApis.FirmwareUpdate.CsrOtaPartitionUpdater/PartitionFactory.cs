/*
 * Creates a Partition for a given device, file and configuration, handing each one the logger
 * supplied at construction.
 */
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    public class PartitionFactory : IPartitionFactory
    {
        private readonly ILogger logger;

        public PartitionFactory(ILogger logger)
        {
            this.logger = logger;
        }

        public IPartition CreatePartition(IGnpDevice device, PartitionFile partitionFile, ProtocolConfiguration configuration)
        {
            return new Partition(logger, device, partitionFile, configuration);
        }
    }
}
