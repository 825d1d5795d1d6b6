using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Programs the ITE image into the EPROM that the CoR device holds: enable access, erase, burn,
	/// verify, then burn the signature. Skipped when the firmware file carries no ITE image.
	/// </summary>
	public class IteUpgradePhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "ITE Upgrade";

		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			if (!context.CorMac.HasValue)
			{
				throw new InvalidOperationException("CoR MAC address not available. Discovery phase must be completed first.");
			}

			if (string.IsNullOrWhiteSpace(context.IteFirmwarePath))
			{
				context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "No ITE image in the firmware file - skipping ITE upgrade");
				return;
			}

			var corMac = context.CorMac.Value;

			// The signature is burned last, so an interrupted upgrade leaves an unsigned image
			// rather than a signed partial one.
			await RunStepAsync(context, currentPhase, totalPhases, "Enabling ITE access on CoR device", "enable ITE access",
				() => context.Updater.EnableIteAccessAsync(context.PortId, corMac)).ConfigureAwait(false);
			await RunStepAsync(context, currentPhase, totalPhases, "Erasing ITE EPROM", "erase ITE EPROM",
				() => context.Updater.EraseIteEpromAsync(context.PortId, corMac)).ConfigureAwait(false);
			await RunStepAsync(context, currentPhase, totalPhases, "Burning ITE image", "burn ITE image",
				() => context.Updater.BurnIteImageAsync(context.PortId, corMac, context.IteFirmwarePath)).ConfigureAwait(false);
			await RunStepAsync(context, currentPhase, totalPhases, "Verifying ITE image", "verify ITE image",
				() => context.Updater.VerifyIteImageAsync(context.PortId, corMac, context.IteFirmwarePath)).ConfigureAwait(false);
			await RunStepAsync(context, currentPhase, totalPhases, "Burning ITE signature", "burn ITE signature",
				() => context.Updater.BurnIteSignatureAsync(context.PortId, corMac, context.IteFirmwarePath)).ConfigureAwait(false);

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, "ITE image programmed and verified");
		}

		private static async Task RunStepAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases, string message, string action, Func<Task<CommandResult>> step)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, message);
			var result = await step().ConfigureAwait(false);
			if (!result.IsSuccess)
			{
				throw new InvalidOperationException($"Failed to {action}. Exit code: {result.ExitCode}. Error: {result.StandardError}");
			}
		}
	}
}
