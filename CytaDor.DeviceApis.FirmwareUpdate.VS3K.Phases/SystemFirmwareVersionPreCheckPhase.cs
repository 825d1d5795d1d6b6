using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Pre-check phase that detects if the system firmware version of both
	/// FoR and CoR already matches the target version, allowing firmware update to be skipped.
	///
	/// When AllTargets is true, the check is bypassed entirely and updates run unconditionally.
	/// </summary>
	public class SystemFirmwareVersionPreCheckPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "System Firmware Version Pre-Check";

		/// <summary>
		/// Executes system firmware version pre-check.
		///
		/// 1. If AllTargets is true, returns immediately (no version comparison)
		/// 2. Reads system firmware version from FoR device
		/// 3. Reads system firmware version from CoR device
		/// 4. If both already match expected version, throws SystemFirmwareAlreadyUpToDateException
		/// 5. Otherwise continues to allow normal update phases
		/// </summary>
		/// <param name="context">The firmware update context containing MAC addresses and device paths.</param>
		/// <param name="currentPhase">Current phase number.</param>
		/// <param name="totalPhases">Total number of phases in the firmware update pipeline.</param>
		/// <exception cref="SystemFirmwareAlreadyUpToDateException">Thrown when both devices already have the expected system firmware version.</exception>
		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			// AllTargets skips the MAC and expected-version checks as well, so this runs even
			// before discovery has filled the MACs.
			if (context.AllTargets)
			{
				context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "alltargets enabled - running unconditional update for all targets");
				return;
			}

			if (!context.CorMac.HasValue || !context.ForMac.HasValue)
			{
				throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
			}

			// An empty or whitespace expected version is rejected rather than compared, since it
			// could never equal a real device reading.
			if (string.IsNullOrWhiteSpace(context.ExpectedSystemFirmwareVersion))
			{
				throw new InvalidOperationException("Expected main version is not available. Build vector MainVersion could not be resolved for system firmware version pre-check.");
			}

			MacAddress corMac = context.CorMac.Value;
			MacAddress forMac = context.ForMac.Value;
			string expectedVersion = context.ExpectedSystemFirmwareVersion;

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"Comparing current system firmware versions against expected " + expectedVersion);

			// FoR is queried with the CoR MAC as the second argument, the same way the CoR query
			// is made.
			string forSystemVersion = await context.Updater
				.GetSystemFirmwareVersionAsync(context.PortId, forMac, corMac)
				.ConfigureAwait(false);

			string corSystemVersion = await context.Updater
				.GetSystemFirmwareVersionAsync(context.PortId, corMac, corMac)
				.ConfigureAwait(false);

			// The comparison is ordinal and exact, so a difference in case or whitespace counts as
			// a mismatch and the update goes ahead. Both devices must match for the update to be
			// skipped.
			if (string.Equals(forSystemVersion, expectedVersion, StringComparison.Ordinal)
				&& string.Equals(corSystemVersion, expectedVersion, StringComparison.Ordinal))
			{
				// This derives from InvalidOperationException, so the caller must catch it before
				// any general InvalidOperationException handler to treat it as a skip rather than
				// a failure.
				throw new SystemFirmwareAlreadyUpToDateException(expectedVersion);
			}

			// Reached whenever either device differs, including when only one of them is current.
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				"Target differs from current versions (FoR: " + forSystemVersion + ", CoR: " + corSystemVersion +
				", Expected: " + expectedVersion + ") - continuing update");
		}
	}

	/// <summary>
	/// Exception thrown when the firmware update should be skipped because
	/// the system firmware version of both FoR and CoR already matches the target version.
	/// </summary>
	public sealed class SystemFirmwareAlreadyUpToDateException : InvalidOperationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SystemFirmwareAlreadyUpToDateException"/> class.
		/// </summary>
		/// <param name="expectedVersion">The expected version that was detected on both devices.</param>
		public SystemFirmwareAlreadyUpToDateException(string expectedVersion)
			: base("Firmware update skipped. Current system firmware version already matches target version " +
				expectedVersion + " for both CoR and FoR.")
		{
		}
	}
}
