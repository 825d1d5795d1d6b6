namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
	/// <summary>
	/// Firmware version type indicator.
	/// </summary>
	public enum FirmwareVersionType : byte
	{
		/// <summary>
		/// Official firmware.
		/// </summary>
		Official = 0,

		/// <summary>
		/// Development firmware.
		/// </summary>
		Development = 1,

		/// <summary>
		/// Demo firmware.
		/// </summary>
		Demo = 2,

		/// <summary>
		/// Test firmware.
		/// </summary>
		Test = 3
	}
}
