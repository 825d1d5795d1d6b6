/*
 * Reads the firmware version of a camera identified by serial number, and updates its firmware.
 * Each operation creates its own API instance from the factory and disposes it afterwards.
 * UpdateFirmware refuses a streaming device, forwards the API's progress callbacks to the progress
 * monitor and the log, and then blocks until the reboot checker sees the device again. It reports
 * 0% Starting first and 100% Complete only after the reboot succeeds.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.PanaCast;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast
{
    public class PanaCastFwUpdater : IPanaCastFwUpdater
    {
        private readonly ILogger logger;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private readonly IPanaCastRebootChecker panaCastRebootChecker;
        private readonly IProgressMonitor progressMonitor;

        public PanaCastFwUpdater(ILogger logger, IPanaCastApiFactory panaCastApiFactory,
            IPanaCastRebootChecker panaCastRebootChecker, IProgressMonitor progressMonitor)
        {
            this.logger = logger;
            this.panaCastApiFactory = panaCastApiFactory;
            this.panaCastRebootChecker = panaCastRebootChecker;
            this.progressMonitor = progressMonitor;
        }

        public Version GetFirmwareVersion(SerialNumber serialNumber)
        {
            using (var api = panaCastApiFactory.CreateApi())
            {
                return api.GetFirmwareVersion(serialNumber.Value).FirmwareVersion;
            }
        }

        public void UpdateFirmware(SerialNumber serialNumber, string firmwarePath)
        {
            using (var api = panaCastApiFactory.CreateApi())
            {
                // This check runs before any progress is reported, so a busy device produces a
                // DeviceBusyException without any Starting event.
                if (api.IsCameraStreaming(serialNumber.Value))
                {
                    throw new DeviceBusyException();
                }
                api.SetProgressHandler(FwuMgr_Progress);
                progressMonitor.ProgressChanged(0, ProgressState.Starting);
                // This call is synchronous; FwuMgr_Progress receives progress callbacks while it
                // runs. If it throws, the using block still disposes the API instance.
                api.UpdateFirmware(serialNumber.Value, firmwarePath);
                api.SetProgressHandler(null);
                logger.LogDebug("Rebooting device.");
                // This throws RebootTimeoutException if the device does not answer within the
                // checker's timeout; in that case Complete is never reported.
                panaCastRebootChecker.WaitForRebootComplete(serialNumber.Value);
                logger.LogDebug("Reboot complete.");
                progressMonitor.ProgressChanged(100, ProgressState.Complete);
            }
        }

        private void FwuMgr_Progress(string updateComponent, int percent)
        {
            progressMonitor.ProgressChanged(percent, ProgressState.Updating);
            // Example: component "fpga" at 40 logs "Updating fpga component. 40% complete."; a
            // null or empty component logs "Updating. 40% complete."
            var componentString = string.IsNullOrEmpty(updateComponent) ? "." : " " + updateComponent + " component.";
            var statusMessage = $"Updating{componentString} {percent}% complete.";
            logger.LogDebug(statusMessage);
        }

        #region IDisposable
        private bool disposedValue = false;

        /// <summary>
        /// Disposing the updater also disposes the injected reboot checker, so the checker belongs
        /// to this updater and must not be shared with another owner.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    panaCastRebootChecker.Dispose();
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
