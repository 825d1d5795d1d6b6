/*
 * Runs a firmware update on one PanaCast device, chosen by serial number, using a
 * PanaCastFwUpdater built with a reboot checker. Every outcome becomes an exit code instead of an
 * exception. Known exception types map to specific codes and are logged at debug level. Anything
 * else becomes UnknownError and is logged as an error.
 */
using System;
using System.Runtime.InteropServices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.PanaCast;
using Microsoft.Extensions.Logging;
using PanaCastAPI;

namespace CydaZo.FirmwareUpdate
{
    public class PanaCastFirmwareUpdater : IPanaCastFirmwareUpdater
    {
        private readonly ILogger logger;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        private readonly FwuConfiguration configuration;
        private readonly IProgressMonitor progressMonitor;

        public PanaCastFirmwareUpdater(
            ILogger logger,
            IPanaCastApiFactory panaCastApiFactory,
            FwuConfiguration configuration,
            IProgressMonitor progressMonitor)
        {
            this.logger = logger;
            this.panaCastApiFactory = panaCastApiFactory;
            this.configuration = configuration;
            this.progressMonitor = progressMonitor;
        }

        public ExitCode PerformUpgrade(PanaCastDevice device)
        {
            ExitCode exitCode;
            try
            {
                // A new reboot checker and updater process are created on every call. Nothing from
                // an earlier attempt is reused.
                PanaCastRebootChecker rebootChecker = new PanaCastRebootChecker(panaCastApiFactory, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(60));
                // The using block disposes the updater process on both success and failure, before
                // any catch block below runs.
                using (var firmwareUpdaterProcess = new PanaCastFwUpdater(logger, panaCastApiFactory, rebootChecker, progressMonitor))
                {
                    firmwareUpdaterProcess.UpdateFirmware(device.SerialNumber, configuration.FirmwareFile);
                    // Success is set only after UpdateFirmware returns without throwing. The
                    // firmware file path comes from the configuration.
                    exitCode = ExitCode.Success;
                    logger.LogDebug("Update successful.");
                }
            }
            catch (ImageFileNotFoundManagedException e)
            {
                // This case and the image and device cases below share the "Failed to start
                // update" prefix, followed by the exception message.
                exitCode = ExitCode.CannotOpenFirmwareFile;
                string message = "Failed to start update. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (InvalidImageFileManagedException e)
            {
                exitCode = ExitCode.InvalidFirmwareFile;
                string message = "Failed to start update. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (DeviceBusyManagedException e)
            {
                // DeviceBusyManagedException maps to FailedToStartFwUpdate, while
                // DeviceBusyException below maps to DeviceBusy. The two are kept as distinct
                // outcomes.
                exitCode = ExitCode.FailedToStartFwUpdate;
                string message = "Failed to start update. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (DeviceBusyException e)
            {
                exitCode = ExitCode.DeviceBusy;
                string message = "The device is currently busy in a call or streaming. Firmware update aborted. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (DeviceNotFoundManagedException e)
            {
                exitCode = ExitCode.NoMatchingDeviceAttached;
                string message = "Failed to start update. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (SEHException e)
            {
                // An SEHException, which the runtime raises for native structured exceptions it
                // cannot map, becomes a generic update failure.
                exitCode = ExitCode.FirmwareUpdateFailed;
                string message = "Update failed. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (RebootTimeoutException e)
            {
                // Maps to the same exit code the normal-mode wait action returns for its own
                // timeout.
                exitCode = ExitCode.ReturnToNormalModeTimeout;
                string message = "Return to normal mode failed. " + e.Message;
                logger.LogDebug(e, message);
            }
            catch (Exception e)
            {
                // Being last, this catch only sees exceptions none of the catches above matched.
                // It is the only one logged at error level.
                exitCode = ExitCode.UnknownError;
                string message = "Update failed. " + e.Message;
                logger.LogError(e, message);
            }

            return exitCode;
        }
    }
}
