namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
	/// <summary>
	/// Classification of current firmware application type.
	/// </summary>
	public enum FirmwareImageType : byte
	{
		/// <summary>
		/// Normal operational firmware application mode.
		/// </summary>
		OperationalApplication = 0,

		/// <summary>
		/// ROM wait-state image where device is waiting for external image load.
		/// </summary>
		RomWaitState = 1
	}
}
