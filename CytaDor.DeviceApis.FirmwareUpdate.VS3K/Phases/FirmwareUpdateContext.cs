using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.Phases
{
	/// <summary>
	/// The state that the phases of one VS3K firmware update share: the inputs resolved before the
	/// first phase, and what each phase finds for the phases after it.
	/// </summary>
	public class FirmwareUpdateContext
	{
		private readonly ProgressReporter progressReporter;

		public FirmwareUpdateContext(VS3KFirmwareUpdate updater, ProgressReporter progressReporter)
		{
			Updater = updater;
			this.progressReporter = progressReporter;
		}

		/// <summary>
		/// Runs the VcpSdkCmd commands of every phase.
		/// </summary>
		public VS3KFirmwareUpdate Updater { get; }

		public string FirmwareFilePath { get; set; }

		public int VendorId { get; set; }

		public int ProductId { get; set; }

		public string TargetSerialNumber { get; set; }

		public bool AllTargets { get; set; }

		public string FwBinaryPath { get; set; }

		public string UptFilePath { get; set; }

		/// <summary>
		/// Null when the firmware file carries no ITE image.
		/// </summary>
		public string? IteFirmwarePath { get; set; }

		public string ExpectedSystemFirmwareVersion { get; set; }

		public int ResetDelayMilliseconds { get; set; }

		/// <summary>
		/// The bank the firmware image is burned to and run from.
		/// </summary>
		public byte FirmwareBank { get; set; } = 1;

		/// <summary>
		/// The bank the UPT (metadata) image is burned to.
		/// </summary>
		public byte UptBank { get; set; } = 2;

		/// <summary>
		/// Set by discovery: the port the target is reached through and its two nodes.
		/// </summary>
		public string PortId { get; set; }

		public MacAddress? CorMac { get; set; }

		public MacAddress? ForMac { get; set; }

		public FirmwareVersion CorCurrentVersion { get; set; }

		public FirmwareVersion ForCurrentVersion { get; set; }

		public byte CorActiveBankNumber { get; set; }

		public byte CorActiveUptBankNumber { get; set; }

		public byte ForActiveBankNumber { get; set; }

		public byte ForActiveUptBankNumber { get; set; }

		public bool IsCorFirmwareBankValid { get; set; }

		public bool IsCorUptBankValid { get; set; }

		public bool IsForFirmwareBankValid { get; set; }

		public bool IsForUptBankValid { get; set; }

		public void ReportProgress(int currentPhase, int totalPhases, string phaseDescription, string? statusMessage = null)
		{
			progressReporter(currentPhase, totalPhases, phaseDescription, statusMessage);
		}
	}
}
