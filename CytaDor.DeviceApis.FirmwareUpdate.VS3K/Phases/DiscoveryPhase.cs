using System;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// Finds the port of the target device by its USB ids and serial number, and the MAC addresses
	/// of its CoR and FoR nodes.
	/// </summary>
	public class DiscoveryPhase : IFirmwareUpdatePhase
	{
		private const string PhaseDescription = "VS3K Network Discovery";

		public async Task ExecuteAsync(FirmwareUpdateContext context, int currentPhase, int totalPhases)
		{
			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				$"Scanning for VS3K device {context.VendorId:X4}:{context.ProductId:X4} with serial number {context.TargetSerialNumber}");

			var scanner = new VS3KDeviceScanner(context.Updater);
			var devices = await scanner.ScanDevicesAsync(context.VendorId, new[] { context.ProductId }).ConfigureAwait(false);

			// The serial number is read from the FoR node; the target is the system whose FoR
			// reports the requested one.
			var target = devices.FirstOrDefault(d =>
				string.Equals(d.SerialNumber.Value, context.TargetSerialNumber, StringComparison.OrdinalIgnoreCase));
			if (target == null)
			{
				throw new InvalidOperationException(
					$"No VS3K device with serial number {context.TargetSerialNumber} found ({devices.Count} VS3K device(s) with an active link).");
			}

			context.PortId = target.PortId;
			context.CorMac = target.CorMac;
			context.ForMac = target.ForMac;

			context.ReportProgress(currentPhase, totalPhases, PhaseDescription,
				$"Found VS3K device on port {target.PortId} - CoR: {target.CorMac}, FoR: {target.ForMac}, system firmware {target.SystemFirmwareVersion}");
		}
	}
}
