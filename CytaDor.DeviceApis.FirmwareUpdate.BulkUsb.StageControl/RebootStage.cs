/*
 * Waits for the device to drop off the bus and come back in normal mode, then exposes the
 * reconnected device through RecreatedDevice. While it waits, a simulated progress run covers the
 * disconnect and reboot timeouts combined, and it is cancelled once the device is back. The device
 * passed in is disposed as soon as the disconnect is seen. Callers must therefore read
 * RecreatedDevice after ExecuteAsync and stop using the old instance.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal class RebootStage : StageBase, IRecreatedDeviceAccess
    {
        private readonly SerialNumber serialNumber;
        private readonly DeviceRebootAwaiter rebootAwaiter;
        private readonly TimeSpan disconnectTimeout;
        private readonly TimeSpan rebootTimeout;
        /// <summary>
        /// Not readonly, because WaitForNormalModeAsync replaces it with the reconnected device.
        /// </summary>
        private IFwuGnpDevice fwuGnpDevice;

        public RebootStage(ILogger logger, IStageProgressReporter progressReporter, IFwuGnpDevice fwuGnpDevice, SerialNumber serialNumber,
            DeviceRebootAwaiter rebootAwaiter, TimeSpan disconnectTimeout, TimeSpan rebootTimeout) : base(logger, progressReporter)
        {
            this.fwuGnpDevice = fwuGnpDevice;
            this.serialNumber = serialNumber;
            this.rebootAwaiter = rebootAwaiter;
            this.disconnectTimeout = disconnectTimeout;
            this.rebootTimeout = rebootTimeout;
        }

        public IFwuGnpDevice RecreatedDevice => this.fwuGnpDevice;

        public async override Task ExecuteAsync()
        {
            using (var cts = new CancellationTokenSource())
            {
                var progressReporter = FakeProgressReporter.CreateProgressReporter(this.progressReporter);
                // For example, a 30 s disconnect timeout and a 3 min reboot timeout give a
                // progress run of 3 min 30 s.
                var progressTask = progressReporter.ReportProgressAsync(this.disconnectTimeout + (this.rebootTimeout), cts.Token);

                await WaitForNormalModeAsync(this.rebootAwaiter, this.fwuGnpDevice.PrimaryGnpAddress, this.fwuGnpDevice.ProductId, this.serialNumber, disconnectTimeout, rebootTimeout);

                cts.Cancel();
                await progressTask;
            }
        }

        private async Task WaitForNormalModeAsync(DeviceRebootAwaiter rebootAwaiter, Address gnpAddress, ProductId productId, SerialNumber serialNumber,
            TimeSpan deviceDisconnectTimeout, TimeSpan returnToNormalModeTimeout)
        {
            logger.LogDebug($"Waiting for device reboot");
            // Both waits use CancellationToken.None, so only their timeouts end them. The progress
            // cancel source has no effect on them.
            await rebootAwaiter.WaitForDeviceDisconnectAsync(fwuGnpDevice, deviceDisconnectTimeout, CancellationToken.None);

            // The old handle is disposed before the reconnect wait, because the device object is
            // recreated when the device returns.
            this.fwuGnpDevice.Dispose();
            logger.LogDebug($"Device is rebooting");

            this.fwuGnpDevice = await rebootAwaiter.WaitForDeviceInNormalModeAsync(async d =>
            {
                // A reconnected device matches only if its product id equals the one captured
                // before the reboot and it reports the same serial number at the original primary
                // address. On a product id mismatch the serial read is skipped.
                var match = productId == d.ProductId;
                if (match)
                {
                    match = serialNumber == await d.GetSerialNumberAsync(gnpAddress);
                }
                return match;
            }, returnToNormalModeTimeout, CancellationToken.None);

            logger.LogDebug($"Device has reconnected");
        }
    }
}
