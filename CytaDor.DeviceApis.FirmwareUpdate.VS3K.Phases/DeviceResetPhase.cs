/*
 * Resets the FoR device and then the CoR device through context.Updater. For each device it waits
 * the context's reset delay and then checks that the port's link is up again. A failed reset, a
 * failed link check or a down link throws InvalidOperationException, so a FoR failure stops the
 * phase before CoR is reset. Both MACs must be set beforehand.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
    using System;
    using System.Threading.Tasks;

    /// <summary>
    /// Resets FoR and then CoR, waiting the configured delay after each reset command.
    /// Confirms the link is up again after each device reset.
    /// </summary>
    public class DeviceResetPhase : IFirmwareUpdatePhase
    {
        private const string PhaseDescription = "Device Reset";

        public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
        {
            if (!context.CorMac.HasValue || !context.ForMac.HasValue)
            {
                throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
            }

            // FoR is reset and its link confirmed before CoR is touched; swapping these calls
            // changes which device is reset first.
            await ResetAndVerifyLinkAsync(
                context: context,
                deviceMac: context.ForMac.Value,
                deviceName: "FoR",
                currentPhase: currentPhase,
                totalPhases: totalPhases).ConfigureAwait(false);

            await ResetAndVerifyLinkAsync(
                context: context,
                deviceMac: context.CorMac.Value,
                deviceName: "CoR",
                currentPhase: currentPhase,
                totalPhases: totalPhases).ConfigureAwait(false);
        }

        /// <summary>
        /// Runs the reset, the wait and the link check for one device, reporting progress before
        /// each step.
        /// </summary>
        private static async Task ResetAndVerifyLinkAsync(
            FirmwareUpdateContext context,
            MacAddress deviceMac,
            string deviceName,
            int currentPhase,
            int totalPhases)
        {
            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"Resetting {deviceName} device");

            var resetResult = await context.Updater.ResetDeviceAsync(context.PortId, deviceMac).ConfigureAwait(false);
            // A failed reset throws at once, so no delay or link check follows it.
            if (!resetResult.IsSuccess)
            {
                throw new InvalidOperationException(
                    $"Failed to reset {deviceName} device. Exit code: {resetResult.ExitCode}. Error: {resetResult.StandardError}");
            }

            // Shows the delay in seconds with three decimals; for example, 2500 ms prints as
            // 2.500.
            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"Waiting {context.ResetDelayMilliseconds / 1000.0:F3} seconds for {deviceName} device to restart");
            // Task.Delay returns at once for 0, waits indefinitely for -1 and throws for any other
            // negative value.
            await Task.Delay(context.ResetDelayMilliseconds).ConfigureAwait(false);

            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"Verifying link status after {deviceName} reset");
            // The link check takes only the port, not the device MAC, so it reports on the port's
            // link rather than on this device alone.
            var linkStatus = await context.Updater.CheckLinkStatusAsync(context.PortId).ConfigureAwait(false);
            // These are two separate failures: the check itself returning an error, and a
            // successful check that reports the link as down.
            if (!linkStatus.IsSuccess)
            {
                throw new InvalidOperationException($"Failed to check link status after resetting {deviceName}. Link status check returned an error.");
            }

            if (!linkStatus.IsLinkUp)
            {
                throw new InvalidOperationException(
                    $"Link is not up after resetting {deviceName}. Link status: {linkStatus.StatusMessage}, Value: {linkStatus.Value}");
            }

            context.ReportProgress(
                currentPhase,
                totalPhases,
                PhaseDescription,
                $"{deviceName} reset successful, link is up");
        }
    }
}
