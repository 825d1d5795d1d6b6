using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Validates the firmware binary's embedded system firmware version matches the
	/// build vector MainVersion on both CoR and FoR devices before upgrade execution.
	/// </summary>
	public class SystemFirmwareVersionValidationPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "System Firmware Version Validation";

		/// <summary>
		/// Executes system firmware version validation against the resolved expected main version.
		/// </summary>
		/// <param name="context">The firmware update context containing MAC addresses and expected version.</param>
		/// <param name="currentPhase">Current phase number.</param>
		/// <param name="totalPhases">Total number of phases in the firmware update pipeline.</param>
		/// <exception cref="InvalidOperationException">Thrown when version reads fail or either device does not match expected version.</exception>
		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			if (!context.CorMac.HasValue || !context.ForMac.HasValue)
			{
				throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
			}

			// Without an expected version there is nothing to check the devices against, so the
			// phase fails instead of passing by default.
			if (string.IsNullOrWhiteSpace(context.ExpectedSystemFirmwareVersion))
			{
				throw new InvalidOperationException("Expected main version is not available. Build vector MainVersion could not be resolved for system firmware version validation.");
			}

			MacAddress corMac = context.CorMac.Value;
			MacAddress forMac = context.ForMac.Value;
			string expectedVersion = context.ExpectedSystemFirmwareVersion;

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"Reading system firmware version for FoR device (expected " + expectedVersion + ")");

			// FoR is checked first; a FoR mismatch throws before CoR is read at all.
			string forSystemVersion = await context.Updater
				.GetSystemFirmwareVersionAsync(context.PortId, forMac, corMac)
				.ConfigureAwait(false);

			// An ordinal, exact match is required, unlike a skip check where a mismatch only means
			// the update continues.
			if (!string.Equals(forSystemVersion, expectedVersion, StringComparison.Ordinal))
			{
				throw new InvalidOperationException(
					"FoR system firmware version does not match build vector MainVersion. Expected: " + expectedVersion + ", Actual FoR: " + forSystemVersion);
			}

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"FoR system firmware version matches: " + forSystemVersion);

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"Reading system firmware version for CoR device (expected " + expectedVersion + ")");

			// CoR is read with its own MAC in both positions.
			string corSystemVersion = await context.Updater
				.GetSystemFirmwareVersionAsync(context.PortId, corMac, corMac)
				.ConfigureAwait(false);

			// Fails the phase if CoR does not report the expected version, even when FoR already
			// matched.
			if (!string.Equals(corSystemVersion, expectedVersion, StringComparison.Ordinal))
			{
				throw new InvalidOperationException(
					"CoR system firmware version does not match build vector MainVersion. Expected: " + expectedVersion + ", Actual CoR: " + corSystemVersion);
			}

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"CoR system firmware version matches: " + corSystemVersion);
		}
	}
}
