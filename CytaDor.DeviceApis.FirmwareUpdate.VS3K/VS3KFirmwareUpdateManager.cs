using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
    /// <summary>
    /// Manages firmware updates for VS3K devices
    /// </summary>
    public class VS3KFirmwareUpdateManager : IVS3KFirmwareUpdateManager
    {
        private readonly VS3KFirmwareUpdate _updater;
        private readonly Func<string, (string FwBinaryPath, string UptFilePath, string IteFirmwarePath, string ExpectedSystemFirmwareVersion)> _firmwareFilesResolver;
        private readonly int _resetDelayMilliseconds;

        /// <summary>
        /// Initializes a new instance of the VS3KFirmwareUpdateManager class
        /// </summary>
        /// <param name="updater">VS3KFirmwareUpdate instance to use (optional, creates default if not provided)</param>
        /// <param name="firmwareFilesResolver">Optional resolver for firmware files (primarily for testing)</param>
        /// <param name="resetDelayMilliseconds">Delay in milliseconds after device reset (optional, defaults to 10000ms/10 seconds)</param>
        public VS3KFirmwareUpdateManager(VS3KFirmwareUpdate? updater = null, Func<string, (string, string, string, string)>? firmwareFilesResolver = null, int resetDelayMilliseconds = 10000)
        {
            // When no updater is passed, one is built around the "VcpSdkCmd.exe" command-line
            // tool. Tests can pass their own updater so the tool is never launched.
            _updater = updater ?? new VS3KFirmwareUpdate("VcpSdkCmd.exe");
            // The resolver runs before any device phase. A bad or unreadable firmware file
            // therefore fails the update before the device is touched.
            _firmwareFilesResolver = firmwareFilesResolver ?? FirmwareFileExtractor.ExtractAndResolveFirmwareFiles;
            _resetDelayMilliseconds = resetDelayMilliseconds;
        }

        /// <summary>
        /// Occurs when firmware update progress changes
        /// </summary>
        public event EventHandler<FirmwareUpdateProgress>? ProgressChanged;

        /// <summary>
        /// Updates the firmware of a specific VS3K device
        /// </summary>
        /// <param name="firmwareFilePath">Path to the firmware file</param>
        /// <param name="vendorId">USB Vendor ID</param>
        /// <param name="productId">USB Product ID</param>
        /// <param name="serialNumber">Serial number of the device to update</param>
        /// <param name="allTargets">Update both CoR and FoR devices</param>
        /// <exception cref="ArgumentException">Thrown when serialNumber is null, empty, or whitespace</exception>
        public async Task UpdateFirmwareAsync(string firmwareFilePath, int vendorId, int productId, string serialNumber, bool allTargets)
        {
            // Validate serial number upfront
            if (string.IsNullOrWhiteSpace(serialNumber))
            {
                throw new ArgumentException("Serial number must be provided", nameof(serialNumber));
            }

            // Extract firmware files and resolve paths
            var (fwBinaryPath, uptFilePath, iteFirmwarePath, expectedSystemFirmwareVersion) = _firmwareFilesResolver(firmwareFilePath);

            // Create firmware update context
            Phases.ProgressReporter reportProgress = ReportProgress;
            // Every phase shares this one context. Values a phase writes into it, such as CorMac
            // and ForMac, are what later phases and the final progress message read.
            var context = new FirmwareUpdateContext(_updater, reportProgress)
            {
                FirmwareFilePath = firmwareFilePath,
                VendorId = vendorId,
                ProductId = productId,
                TargetSerialNumber = serialNumber,
                AllTargets = allTargets,
                FwBinaryPath = fwBinaryPath,
                UptFilePath = uptFilePath,
                IteFirmwarePath = iteFirmwarePath,
                ExpectedSystemFirmwareVersion = expectedSystemFirmwareVersion,
                ResetDelayMilliseconds = _resetDelayMilliseconds
            };

            // Execute firmware update phases in sequence
            var phases = new IFirmwareUpdatePhase[]
            {
                new DiscoveryPhase(),
                new SystemFirmwareVersionPreCheckPhase(),
                new RunningFirmwareValidationPhase(),
                new ActiveBanksValidationPhase(),
                new FlashContentVerificationPhase(),
                new PreUpgradeConfigurationPhase(),
                new VS3KForUpgradePhase(),
                new IteUpgradePhase(),
                new VS3KCorUpgradePhase(),
                new DeviceResetPhase(),
                new SystemFirmwareVersionValidationPhase(),
                new CompletionPhase()
            };

            // Phase numbers are 1-based. With the twelve phases listed above, the last phase
            // reports 12 of 12, and the completion report repeats 12 of 12.
            int totalPhases = phases.Length;
            for (int i = 0; i < phases.Length; i++)
            {
                int currentPhase = i + 1;
                // Phases run strictly one after another and are awaited in turn. An exception from
                // any phase ends the update there, so later phases, including reset and version
                // validation, never run. Flashing must stay after the checks and preparation, and
                // version validation must stay after the reset.
                await phases[i].ExecuteAsync(context, currentPhase, totalPhases).ConfigureAwait(false);
            }

            // Final 100% progress report
            ReportProgress(totalPhases, totalPhases, "Firmware update completed", $"Firmware update completed for CoR ({context.CorMac}) and FoR ({context.ForMac})");
        }

        /// <summary>
        /// Reports progress to subscribers
        /// </summary>
        private void ReportProgress(int currentPhase, int totalPhases, string phaseDescription, string? statusMessage = null)
        {
            var progress = new FirmwareUpdateProgress(currentPhase, totalPhases, phaseDescription, statusMessage);
            // The null-conditional invoke makes reporting a no-op when nobody is subscribed. A
            // handler that throws propagates into whichever phase reported progress.
            ProgressChanged?.Invoke(this, progress);
        }
    }
}
