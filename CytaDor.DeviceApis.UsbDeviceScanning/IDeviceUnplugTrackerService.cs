using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Remembers which HID instances belong to a USB device, because once a HID instance is
    /// removed its parent can no longer be looked up.
    /// </summary>
    public interface IDeviceUnplugTrackerService
    {
        void Track(UsbHidDeviceInfo hidDevice);

        /// <summary>
        /// True when the removed instance belongs to a tracked device; that device is no longer
        /// tracked afterwards.
        /// </summary>
        bool TryGetUnpluggedDevice(DeviceInstanceId removedInstanceId, out UsbDeviceInstanceId usbInstanceId);
    }
}
