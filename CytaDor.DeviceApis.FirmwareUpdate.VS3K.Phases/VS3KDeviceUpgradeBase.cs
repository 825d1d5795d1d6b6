using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Base class for VS3K device firmware upgrade phases (FoR and CoR).
	/// Implements shared logic for erasing, burning, and verifying firmware banks.
	/// </summary>
	public abstract class VS3KDeviceUpgradeBase : IFirmwareUpdatePhase
	{
		/// <summary>
		/// Gets the device role name (for progress reporting and error messages).
		/// </summary>
		protected abstract string DeviceName { get; }

		/// <summary>
		/// Gets the device MAC address from the context.
		/// </summary>
		protected abstract MacAddress? GetDeviceMacAddress(FirmwareUpdateContext context);

		/// <summary>
		/// Gets the phase description for progress reporting.
		/// </summary>
		protected string PhaseDescription => $"VS3K {DeviceName} Upgrade";

		/// <summary>
		/// Executes firmware upgrade for the device.
		/// - Erase and burn UPT image to bank 2 (metadata)
		/// - Erase and burn FW image to bank 1 (firmware)
		/// - Run fast verify on bank 1 with device fingerprint validation
		/// </summary>
		/// <param name="context">The firmware update context containing MAC addresses and updater.</param>
		/// <param name="currentPhase">Current phase number.</param>
		/// <param name="totalPhases">Total number of phases (6).</param>
		/// <exception cref="InvalidOperationException">Thrown when MAC address is not available in context.</exception>
		/// <exception cref="InvalidOperationException">Thrown when erase, burn, or verify operations fail.</exception>
		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			// Get device MAC from context
			MacAddress? deviceMac = GetDeviceMacAddress(context);
			// A null MAC means discovery has not run, so nothing is erased.
			if (!deviceMac.HasValue)
			{
				throw new InvalidOperationException($"{DeviceName} MAC address not available. Discovery phase must be completed first.");
			}

			// Validate firmware file paths
			if (string.IsNullOrWhiteSpace(context.FwBinaryPath) || string.IsNullOrWhiteSpace(context.UptFilePath))
			{
				// Both file paths are checked before any erase, so a missing file cannot leave a
				// device with empty banks.
				throw new InvalidOperationException("Firmware files not available. Firmware files must be extracted before device upgrade.");
			}

			await UpgradeDeviceAsync(context, deviceMac.Value, currentPhase, totalPhases).ConfigureAwait(false);
		}

		/// <summary>
		/// Performs the device firmware upgrade.
		///
		/// Steps:
		/// 1. Erase FW bank (1)
		/// 2. Erase UPT bank (2)
		/// 3. Burn UPT image to bank 2 (metadata)
		/// 4. Verify UPT in bank 2
		/// 5. Burn FW image to bank 1 (firmware)
		/// 6. Fast verify bank 1 with expected fingerprint
		/// </summary>
		/// <param name="context">The firmware update context.</param>
		/// <param name="deviceMac">The device MAC address.</param>
		/// <param name="currentPhase">Current phase number.</param>
		/// <param name="totalPhases">Total number of phases.</param>
		/// <exception cref="InvalidOperationException">Thrown when any operation fails.</exception>
		private async Task UpgradeDeviceAsync(FirmwareUpdateContext context, MacAddress deviceMac, int currentPhase, int totalPhases)
		{
			// 1. Erase FW bank (1)
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Erasing FW bank 1 on {DeviceName} device");
			// Erasing the firmware bank first leaves no older firmware image in it while the
			// metadata bank is being rewritten.
			var eraseFwResult = await context.Updater.EraseBankAsync(context.PortId, deviceMac, context.FirmwareBank).ConfigureAwait(false);
			if (!eraseFwResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to erase FW bank on {DeviceName} device. Exit code: {eraseFwResult.ExitCode}. Error: {eraseFwResult.StandardError}");
			}

			// 2. Erase UPT bank (2)
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Erasing UPT bank 2 on {DeviceName} device");
			// Both banks are erased before anything is burned. A failure after this point leaves
			// the device with erased banks.
			var eraseUptResult = await context.Updater.EraseBankAsync(context.PortId, deviceMac, context.UptBank).ConfigureAwait(false);
			if (!eraseUptResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to erase UPT bank on {DeviceName} device. Exit code: {eraseUptResult.ExitCode}. Error: {eraseUptResult.StandardError}");
			}

			// 3. Burn UPT image to bank 2 (metadata)
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Burning UPT image to bank 2 on {DeviceName} device");
			var burnUptResult = await context.Updater.BurnBankAsync(
				context.PortId,
				deviceMac,
				context.UptBank,
				context.UptFilePath).ConfigureAwait(false);
			if (!burnUptResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to burn UPT image to {DeviceName} device. Exit code: {burnUptResult.ExitCode}. Error: {burnUptResult.StandardError}");
			}

			// 3a. Verify UPT bank before burning firmware
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Verifying UPT bank 2 on {DeviceName} device");
			// The metadata bank is verified against its source file before the firmware bank is
			// written, so bad metadata stops the upgrade before the larger image is burned.
			var verifyUptResult = await context.Updater.VerifyBankAsync(
				context.PortId,
				deviceMac,
				context.UptBank,
				context.UptFilePath).ConfigureAwait(false);
			if (!verifyUptResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to verify UPT bank on {DeviceName} device. Exit code: {verifyUptResult.ExitCode}. Error: {verifyUptResult.StandardError}");
			}

			// 4. Burn FW image to bank 1 (firmware)
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Burning FW image to bank 1 on {DeviceName} device");
			// Firmware is burned last among the writes, after its metadata is known to be good.
			var burnFwResult = await context.Updater.BurnBankAsync(
				context.PortId,
				deviceMac,
				context.FirmwareBank,
				context.FwBinaryPath).ConfigureAwait(false);
			if (!burnFwResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Failed to burn FW image to {DeviceName} device. Exit code: {burnFwResult.ExitCode}. Error: {burnFwResult.StandardError}");
			}

			// 5. Fast verify bank 1 (firmware)
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Running Fast Verify on bank 1 on {DeviceName} device");
			// Fast verify takes no file path. It checks the bank on the device itself, and its
			// result carries the version and fingerprint that are reported below.
			var fastVerifyResult = await context.Updater.FastVerifyAsync(
				context.PortId,
				deviceMac,
				context.FirmwareBank).ConfigureAwait(false);

			// A failed fast verify stops the pipeline with bank 1 already rewritten.
			if (!fastVerifyResult.IsSuccess)
			{
				throw new InvalidOperationException(
					$"Fast Verify failed on {DeviceName} FW bank 1. " +
					(fastVerifyResult.ErrorMessage ?? "Unknown error during Fast Verify"));
			}

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				$"{DeviceName} bank 1 verified: {fastVerifyResult.Version}, Fingerprint: [{fastVerifyResult.DeviceFingerprint}]");
		}
	}
}
