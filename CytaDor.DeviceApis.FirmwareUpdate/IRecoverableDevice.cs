using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Represents a device that enters a special Firmware Update (FWU)
    /// mode when a firmware update is performed on it. What Firmware Update
    /// mode entails and how the device actually enters it is device specific.
    /// </summary>
    public interface IRecoverableDevice : IFwuDevice
    {
		/// <summary>
		/// The vendor id can change when the device is in update mode, so it is kept apart from the
		/// normal one.
		/// </summary>
		VendorId FirmwareUpdateModeVendorId { get; }
		bool HasDockableHeadset { get; }
    }
}
