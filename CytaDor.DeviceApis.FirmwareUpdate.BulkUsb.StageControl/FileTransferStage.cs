/*
 * Runs the file-transfer step of a firmware update. ExecuteAsync asks the factory for a bulk
 * device addressed by product id and serial number, sends the build vector file to it, and
 * disposes the device when the transfer ends. The stage keeps no state between runs beyond the
 * values given to its constructor.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class FileTransferStage : StageBase
    {
        private readonly IBulkdDeviceFactory deviceFactory;
        private readonly ProductId productId;
        private readonly SerialNumber serialNumber;
        private readonly string buildVectorPath;

        public FileTransferStage(
            ILogger logger,
            IStageProgressReporter progressReporter,
            IBulkdDeviceFactory deviceFactory,
            ProductId productId,
            SerialNumber serialNumber,
            string buildVectorPath) : base(logger, progressReporter)
        {
            this.deviceFactory = deviceFactory;
            this.productId = productId;
            this.serialNumber = serialNumber;
            this.buildVectorPath = buildVectorPath;
        }

        public async override Task ExecuteAsync()
        {
            // The cancellation source is never cancelled here, so the transfer runs until
            // UpdateAsync finishes or throws. The device and the source are disposed even when the
            // transfer fails.
            using (var bulkDevice = deviceFactory.Create(productId.Value, serialNumber.Value, progressReporter))
            using (var cts = new CancellationTokenSource())
            {
                logger.LogDebug($"File transfer started");
                await bulkDevice.UpdateAsync(buildVectorPath, cts.Token);
                logger.LogDebug($"File transfer completed");
            }
        }
    }
}
