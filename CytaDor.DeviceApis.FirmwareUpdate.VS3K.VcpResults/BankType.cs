namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
	/// <summary>
	/// Bank types for firmware upgrade operations.
	/// </summary>
	public enum BankType : byte
	{
		/// <summary>
		/// Unknown or invalid bank type.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// Firmware bank (contains operational firmware).
		/// </summary>
		Firmware = 1,

		/// <summary>
		/// Upgrade Task (UPT) bank - contains device fingerprint metadata.
		/// </summary>
		UPT = 2
	}
}
