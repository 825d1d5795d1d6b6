using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Validates running firmware versions on both CoR and FoR devices.
	/// </summary>
	public class RunningFirmwareValidationPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "Running Firmware Validation";

		/// <summary>
		/// Executes running firmware validation by reading versions from both devices.
		///
		/// Validation Logic:
		/// 1. Read running firmware version from CoR device, fail if it is in ROM wait-state mode
		/// 2. Read running firmware version from FoR device, fail if it is in ROM wait-state mode
		/// 3. Report versions for troubleshooting (no validation of minimum version requirements)
		/// </summary>
		/// <param name="context">The firmware update context containing MAC addresses.</param>
		/// <param name="currentPhase">Current phase number (1-6).</param>
		/// <param name="totalPhases">Total number of phases (6).</param>
		/// <exception cref="InvalidOperationException">Thrown when version reads fail or validation fails.</exception>
		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			// Both MACs must be set, because both devices are read below.
			if (!context.CorMac.HasValue || !context.ForMac.HasValue)
			{
				throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
			}

			// Read CoR running device versions
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Reading running firmware version for CoR device");
			// The version is stored on the context before the ROM check, so it is kept even when
			// the check throws.
			var corVersion = await context.Updater.GetRunningFirmwareVersionAsync(context.PortId, context.CorMac.Value).ConfigureAwait(false);
			context.CorCurrentVersion = corVersion;
			// A device in ROM wait-state is not running its operational image, and this pipeline
			// cannot flash it from there, so the run stops here.
			if (corVersion.ImageType == FirmwareImageType.RomWaitState)
			{
				throw new InvalidOperationException(
					$"CoR device is in ROM wait-state mode. Detected CoR image type '{corVersion.ImageType}' for version {corVersion}. This tool cannot recover from ROM wait-state mode.");
			}

			// Read FoR running device versions
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "Reading running firmware version for FoR device");
			// FoR is read only after CoR passes. A CoR failure leaves ForCurrentVersion unset.
			var forVersion = await context.Updater.GetRunningFirmwareVersionAsync(context.PortId, context.ForMac.Value).ConfigureAwait(false);
			context.ForCurrentVersion = forVersion;
			if (forVersion.ImageType == FirmwareImageType.RomWaitState)
			{
				throw new InvalidOperationException(
					$"FoR device is in ROM wait-state mode. Detected FoR image type '{forVersion.ImageType}' for version {forVersion}. This tool cannot recover from ROM wait-state mode.");
			}

			// Only the image type is checked here; version numbers are reported, not compared.
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, $"Running firmware is operational - CoR: {corVersion}, FoR: {forVersion}");
		}
	}
}
