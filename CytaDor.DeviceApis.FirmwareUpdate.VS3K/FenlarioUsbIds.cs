namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
	/// <summary>
	/// Fenlario USB Vendor ID and VS3K/Reach product IDs.
	/// </summary>
	public static class FenlarioUsbIds
	{
		/// <summary>
		/// Fenlario vendor ID.
		/// </summary>
		public const int VendorId = 0x0B0E;

		/// <summary>
		/// VS3K Reach product ID.
		/// </summary>
		public const int ReachProductId = 0x4501;
	}
}
