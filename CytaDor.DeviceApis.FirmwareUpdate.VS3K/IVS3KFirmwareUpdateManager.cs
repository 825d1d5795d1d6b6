using System.Threading.Tasks;
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K
{
	/// <summary>
	/// Interface for VS3K firmware update manager.
	/// Implements the 6-phase firmware update process for VS3K Reach devices.
	/// </summary>
	public interface IVS3KFirmwareUpdateManager
	{
        /// <summary>
        /// Event raised when firmware update progress changes.
        /// Includes state changes and detailed progress percentages within states.
        /// </summary>
        event EventHandler<FirmwareUpdateProgress> ProgressChanged;

        /// <summary>
        /// Executes the complete 6-phase firmware update process for VS3K devices.
        ///
        /// Phases:
        /// 1. VS3K Network Discovery
        /// 2. VS3K Configuration
        /// 3. Running Firmware Validation
        /// 4. VS3K CoR Device Upgrade
        /// 5. VS3K FoR Device Upgrade
        /// 6. VS3K Link Verification
        ///
        /// </summary>
        /// <param name="firmwareFilePath">Path to the firmware file (.vsfw).</param>
        /// <param name="vendorId">Vendor ID from build vector metadata.</param>
        /// <param name="productId">Product ID from device metadata.</param>
        /// <param name="serialNumber">Optional serial number filter for target device selection.</param>
        /// <param name="allTargets">When true, continue on per-target failures and exit success if at least one target succeeds.</param>
        Task UpdateFirmwareAsync(string firmwareFilePath, int vendorId, int productId, string? serialNumber, bool allTargets);
	}
}
