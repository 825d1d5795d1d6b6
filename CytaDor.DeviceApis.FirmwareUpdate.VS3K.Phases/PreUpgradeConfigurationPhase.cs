using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Configures devices for firmware update by disabling Auto LPPF and forcing active mode.
	/// </summary>
	public class PreUpgradeConfigurationPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "Pre-Upgrade Configuration";
		/// <summary>
		/// Total tries, counting the first. Each extra try adds a reset and a 10 s wait.
		/// </summary>
		private const int MaxPreparationAttempts = 2;
		/// <summary>
		/// The value GetOperationModeAsync must report for the link to count as active.
		/// </summary>
		private const byte ActiveMode = 0x05;
		/// <summary>
		/// The fixed wait after a reset, before the next attempt starts talking to the devices.
		/// </summary>
		private const int ResetDelayMilliseconds = 10000; // 10s wait after reset

		/// <summary>
		/// Configures devices for firmware update with retry logic.
		/// On first attempt: disables Auto LPPF and tries to force active mode.
		/// On second attempt: if active mode fails, resets devices and retries from the beginning.
		/// Only fails after both attempts exhausted.
		/// </summary>
		/// <param name="context">The firmware update context containing MAC addresses and updater.</param>
		/// <param name="currentPhase">Current phase number (1-6).</param>
		/// <param name="totalPhases">Total number of phases (6).</param>
		/// <exception cref="InvalidOperationException">Thrown when preparation fails after both attempts.</exception>
		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			// Both MACs are dereferenced with '!' in the helpers below, so this check must stay
			// ahead of every helper call.
			if (!context.CorMac.HasValue || !context.ForMac.HasValue)
			{
				throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
			}

			// Keeps the most recent active-mode failure so it can be rethrown once every attempt
			// has failed.
			InvalidOperationException? lastActiveModeException = null;

			// With MaxPreparationAttempts = 2 there is at most one reset: attempt 1 fails, devices
			// reset, attempt 2 runs, and a second failure is thrown.
			for (int attempt = 1; attempt <= MaxPreparationAttempts; attempt++)
			{
				// The first attempt gets no suffix; the second shows " (Attempt 2/2)" in progress
				// messages.
				string attemptSuffix = attempt > 1 ? $" (Attempt {attempt}/{MaxPreparationAttempts})" : string.Empty;
				// Auto LPPF is disabled again on every attempt because a reset can restore it. A
				// failure here is thrown outside the try block, so it is never retried.
				await DisableAutoLppfAsync(context, currentPhase, totalPhases, attemptSuffix).ConfigureAwait(false);

				try
				{
					// Only InvalidOperationException from this call triggers a reset and retry.
					await ForceAndVerifyActiveModeAsync(context, currentPhase, totalPhases, attemptSuffix).ConfigureAwait(false);
					context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Devices prepared successfully for firmware update");
					return; // Success, exit method
				}
				catch (InvalidOperationException ex)
				{
					// The last failure is stored before the reset, so the rethrown error describes
					// active mode rather than the reset.
					lastActiveModeException = ex;

					// If this was the last attempt, don't reset - just fall through to throw the exception
					if (attempt < MaxPreparationAttempts)
					{
						// The reset runs only between attempts. If the reset itself throws, that
						// exception ends the phase and replaces the stored one.
						await ResetDevicesForRetryAsync(context, currentPhase, totalPhases, lastActiveModeException?.Message ?? "Active mode verification failed").ConfigureAwait(false);
						// Loop continues to next attempt
					}
				}
			}

			// The fallback applies only if the loop ends without recording a failure.
			throw lastActiveModeException ?? new InvalidOperationException("Pre-upgrade configuration failed without a detailed error.");
		}

		/// <summary>
		/// Disables Auto LPPF on both CoR and FoR devices.
		/// </summary>
		private static async Task DisableAutoLppfAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases, string attemptSuffix)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Disabling Auto LPPF on CoR device{attemptSuffix}");
			var corLppfResult = await context.Updater.DisableAutoLppfAsync(context.PortId, context.CorMac!.Value).ConfigureAwait(false);
			if (!corLppfResult.IsSuccess)
			{
				throw new InvalidOperationException($"Failed to disable Auto LPPF on CoR device. Exit code: {corLppfResult.ExitCode}. Error: {corLppfResult.StandardError}");
			}

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Disabling Auto LPPF on FoR device{attemptSuffix}");
			var forLppfResult = await context.Updater.DisableAutoLppfAsync(context.PortId, context.ForMac!.Value).ConfigureAwait(false);
			if (!forLppfResult.IsSuccess)
			{
				throw new InvalidOperationException($"Failed to disable Auto LPPF on FoR device. Exit code: {forLppfResult.ExitCode}. Error: {forLppfResult.StandardError}");
			}
		}

		/// <summary>
		/// Forces the VS3K link to active mode and verifies the link mode.
		/// Throws exception if active link cannot be achieved.
		/// </summary>
		private static async Task ForceAndVerifyActiveModeAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases, string attemptSuffix)
		{
			// Force link to active mode
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Forcing VS3K link to Active mode{attemptSuffix}");
			var forceResult = await context.Updater.ForceActiveModeAsync(context.PortId).ConfigureAwait(false);
			if (!forceResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to force VS3K link to Active mode. Exit code: {forceResult.ExitCode}. Error: {forceResult.StandardError}");
			}

			// Verify link is active
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Verifying link is Active{attemptSuffix}");
			// The mode is read through the CoR MAC; that reading stands for the whole link.
			var linkMode = await context.Updater.GetOperationModeAsync(context.PortId, context.CorMac!.Value).ConfigureAwait(false);
			if (linkMode.Mode != ActiveMode)
			{
				throw new InvalidOperationException(
					$"Failed to achieve Active link. Current mode: 0x{linkMode.Mode:X2}, Expected: 0x{ActiveMode:X2} (Active)");
			}
		}

		/// <summary>
		/// Resets the appropriate devices before retrying active mode.
		///
		/// Strategy:
		/// - If link is UP: reset BOTH CoR and FoR devices (restores communication chain)
		/// - If link is DOWN: reset CoR device only (skip FoR, unreachable)
		/// </summary>
		private static async Task ResetDevicesForRetryAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases, string currentModeInfo)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Link is not Active ({currentModeInfo}), performing reset and retry");

			// Check if link is accessible before deciding which devices to reset
			var linkInfo = await context.Updater.CheckLinkStatusAsync(context.PortId).ConfigureAwait(false);

			// The link state at the moment of failure decides the reset: FoR is reset only when
			// the link reports up.
			if (linkInfo.IsLinkUp)
			{
				// Link is UP: reset BOTH devices to restore communication chain
				await ResetBothDevicesAsync(context, currentPhase, totalPhases).ConfigureAwait(false);
			}
			else
			{
				// Link is DOWN: skip FoR (unreachable), reset CoR only
				await ResetCorDeviceOnlyAsync(context, currentPhase, totalPhases).ConfigureAwait(false);
			}

			// Wait 10 seconds for devices to restart
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Waiting for devices to restart after reset");
			// This runs after either reset path, so the next attempt never begins right after a
			// reset command.
			await Task.Delay(ResetDelayMilliseconds).ConfigureAwait(false);
		}

		/// <summary>
		/// Resets both CoR and FoR devices (when link is UP).
		/// </summary>
		private static async Task ResetBothDevicesAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			// Reset FoR device
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Resetting VS3K FoR device");
			// FoR is reset before CoR, so the CoR reset is issued only after FoR has accepted its
			// own. A failed FoR reset stops the phase before CoR is touched.
			var forResetResult = await context.Updater.ResetDeviceAsync(context.PortId, context.ForMac!.Value).ConfigureAwait(false);
			if (!forResetResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to reset FoR device. Exit code: {forResetResult.ExitCode}. Error: {forResetResult.StandardError}");
			}

			// Reset CoR device
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Resetting VS3K CoR device");
			var corResetResult = await context.Updater.ResetDeviceAsync(context.PortId, context.CorMac!.Value).ConfigureAwait(false);
			if (!corResetResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to reset CoR device. Exit code: {corResetResult.ExitCode}. Error: {corResetResult.StandardError}");
			}
		}

		/// <summary>
		/// Resets CoR device only (when link is DOWN, FoR is unreachable).
		/// </summary>
		private static async Task ResetCorDeviceOnlyAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "No link detected, resetting VS3K CoR device only");
			var corResetResult = await context.Updater.ResetDeviceAsync(context.PortId, context.CorMac!.Value).ConfigureAwait(false);
			if (!corResetResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to reset CoR device. Exit code: {corResetResult.ExitCode}. Error: {corResetResult.StandardError}");
			}
		}
	}
}
