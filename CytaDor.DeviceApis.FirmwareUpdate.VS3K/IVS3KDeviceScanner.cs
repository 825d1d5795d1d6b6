using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
	/// <summary>
	/// Scans for VS3K connected devices.
	/// </summary>
	public interface IVS3KDeviceScanner
	{
		/// <summary>
		/// Check if a vendor/product ID pair is a known VS3K supported device.
		/// </summary>
		/// <param name="vendorId">USB Vendor ID</param>
		/// <param name="productId">USB Product ID</param>
		/// <returns>True if known VS3K device</returns>
		bool IsKnownDevice(int vendorId, int productId);

		/// <summary>
		/// Scans for VS3K devices, optionally filtered by Vendor/Product IDs.
		/// </summary>
		/// <param name="vendorId">USB Vendor ID to filter</param>
		/// <param name="productIds">USB Product IDs to filter</param>
		/// <returns>List of VS3K devices found</returns>
		Task<IReadOnlyList<VS3KDevice>> ScanDevicesAsync(int vendorId, IReadOnlyList<int> productIds);
	}
}
