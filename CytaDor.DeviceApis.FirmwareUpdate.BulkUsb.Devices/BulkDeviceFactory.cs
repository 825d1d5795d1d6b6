/*
 * Creates a BulkDevice for a given product id, serial number and progress reporter, handing each
 * one the logger the factory was built with; the factory holds no other state.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Devices
{
    internal class BulkDeviceFactory : IBulkdDeviceFactory
    {
        private readonly ILogger logger;

        public BulkDeviceFactory(ILogger logger)
        {
            this.logger = logger;
        }

        public IBulkDevice Create(int productId, string serialNumber, IStageProgressReporter progressReporter)
        {
            return new BulkDevice(logger, productId, serialNumber, progressReporter);
        }
    }
}
