/*
 * Updates firmware through an IVS3KFirmwareUpdateManager and turns its ProgressChanged events into
 * progress-monitor updates and debug log lines. UpdateFirmware reports 0% Starting before the
 * awaited manager call and 100% Complete after it. The event subscription made in the constructor
 * lasts until Dispose removes it.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Reach
{
    public class ReachFwUpdater : IReachFwUpdater
    {
        private readonly ILogger logger;
        private readonly IVS3KFirmwareUpdateManager vs3k;
        private readonly IProgressMonitor progressMonitor;

        public ReachFwUpdater(ILogger logger, IVS3KFirmwareUpdateManager vs3k, IProgressMonitor progressMonitor)
        {
            this.logger = logger;
            this.vs3k = vs3k;
            this.progressMonitor = progressMonitor;
            vs3k.ProgressChanged += Vs3k_ProgressChanged;
        }

        public async Task UpdateFirmware(string firmwarePath, VendorId vendorId, ProductId productId,
            SerialNumber serialNumber, bool allTargets)
        {
            // If the manager call throws, Complete is never reported.
            progressMonitor.ProgressChanged(0, ProgressState.Starting);

            await vs3k.UpdateFirmwareAsync(firmwarePath, vendorId.Value, productId.Value, serialNumber.Value, allTargets);

            progressMonitor.ProgressChanged(100, ProgressState.Complete);
        }

        private void Vs3k_ProgressChanged(object sender, FirmwareUpdateProgress e)
        {
            progressMonitor.ProgressChanged(e.PercentComplete, ProgressState.Updating);
            // A null status message is logged as an empty string.
            var statusMessage = e.StatusMessage ?? "";
            logger.LogDebug(statusMessage);
        }

        #region IDisposable Support
        private bool disposedValue = false;

        /// <summary>
        /// Removing the handler means manager progress no longer reaches this object's progress
        /// monitor once it is disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    vs3k.ProgressChanged -= Vs3k_ProgressChanged;
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
