using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities
{
    /// <summary>
    /// What the updaters ask about the USB bus while a device switches between normal and update
    /// mode.
    /// </summary>
    public interface IUsbService
    {
        /// <summary>
        /// Whether a USB device with these ids is attached now.
        /// </summary>
        bool IsAttached(VendorId vendorId, ProductId productId);

        /// <returns>True while Windows is still installing a driver for a newly attached device.</returns>
        bool IsDriverInstallationInProgress();
    }
}
