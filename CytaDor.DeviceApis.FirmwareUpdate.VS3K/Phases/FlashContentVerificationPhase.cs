using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Runs Fast Verify on the firmware bank of both devices before it is rewritten and reports
	/// what each bank holds; the outcome is reported, not enforced, since the upgrade rewrites the
	/// bank.
	/// </summary>
	public class FlashContentVerificationPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "Flash Content Verification";

		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			if (!context.CorMac.HasValue || !context.ForMac.HasValue)
			{
				throw new InvalidOperationException("MAC addresses not available. Discovery phase must be completed first.");
			}

			await VerifyAsync(context, context.CorMac.Value, "CoR", currentPhase, totalPhases).ConfigureAwait(false);
			await VerifyAsync(context, context.ForMac.Value, "FoR", currentPhase, totalPhases).ConfigureAwait(false);
		}

		private static async Task VerifyAsync(FirmwareUpdateContext context, MacAddress deviceMac, string deviceName, int currentPhase, int totalPhases)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				$"Running Fast Verify on bank {context.FirmwareBank} on {deviceName} device");

			var result = await context.Updater.FastVerifyAsync(context.PortId, deviceMac, context.FirmwareBank).ConfigureAwait(false);

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription, result.IsSuccess
				? $"{deviceName} bank {context.FirmwareBank} content: {result.Version}, Fingerprint: [{result.DeviceFingerprint}]"
				: $"{deviceName} bank {context.FirmwareBank} content could not be verified: {result.ErrorMessage}");
		}
	}
}
