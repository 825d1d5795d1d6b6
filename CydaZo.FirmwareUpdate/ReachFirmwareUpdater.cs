/*
 * Runs a firmware update for one Reach device through an injected updater and maps the outcome to
 * an exit code. An already up-to-date system gets its own code rather than counting as a failure.
 * The class owns the injected updater and releases it through the standard dispose pattern.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Reach;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate
{
    public class ReachFirmwareUpdater : IReachFirmwareUpdater, IDisposable
    {
        private readonly ILogger logger;
        private readonly FwuConfiguration configuration;
        private readonly IReachFwUpdater reachFwUpdater;

        private bool disposedValue;

        public ReachFirmwareUpdater(
           ILogger logger,
           FwuConfiguration configuration,
           IReachFwUpdater reachFwUpdater)
        {
            this.logger = logger;
            this.configuration = configuration;
            this.reachFwUpdater = reachFwUpdater;
        }

        public async Task<ExitCode> PerformUpgradeAsync(ReachDevice device)
        {
            ExitCode exitCode;
            try
            {
                // The firmware file and the AllTargets setting come from the configuration. The
                // vendor id, product id and serial number come from the device.
                await reachFwUpdater.UpdateFirmware(configuration.FirmwareFile, device.VendorId, device.ProductId, device.SerialNumber, configuration.AllTargets);
                exitCode = ExitCode.Success;
                logger.LogDebug("Update successful.");
            }
            catch (SystemFirmwareAlreadyUpToDateException e)
            {
                // Logged at warning level because this outcome is reported as a skipped update,
                // not a failure.
                exitCode = ExitCode.FirmwareAlreadyUpToDate;
                string message = "Update skipped. " + e.Message;
                logger.LogWarning(e, message);
            }
            catch (Exception e)
            {
                exitCode = ExitCode.UnknownError;
                string message = "Update failed. " + e.Message;
                logger.LogError(e, message);
            }

            return exitCode;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The disposedValue flag makes repeated Dispose calls harmless, so the injected
            // updater is disposed at most once.
            if (!disposedValue)
            {
                // The injected updater is disposed only on the explicit path where disposing is
                // true.
                if (disposing)
                {
                    reachFwUpdater.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            // Tells the runtime not to run a finalizer for this already cleaned-up object.
            GC.SuppressFinalize(this);
        }
    }
}
