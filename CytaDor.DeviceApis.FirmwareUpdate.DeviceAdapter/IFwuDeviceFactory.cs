/*
 * Declares a factory contract for recognizing USB devices by vendor and product id and for
 * creating firmware-update, recovery and over-the-air device objects. Each of its four operations
 * has two overloads: one takes raw integers or USB HID info plus a device-info XML file path, and
 * the other takes typed ids or HID info plus a device-info repository.
 */
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;

namespace CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter
{
    public interface IFwuDeviceFactory
    {
        /// <summary>
        /// Two out flags come back alongside the result, so callers can tell whether the id pair
        /// matched the normal-mode or the firmware-update-mode entry.
        /// </summary>
        bool IsKnownDevice(int vid, int pid, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch, string deviceInfoXmlFile);

        bool IsKnownDevice(VendorId vendorId, ProductId productId, out bool normalModeVidPidMatch, out bool fwUpdateModeVidPidMatch, IDeviceFwuInfoRepository deviceInfo);

        FwuDevice CreateFwuDevice(UsbHidDeviceInfo hidDeviceInfo, string deviceInfoXmlFile);

        FwuDevice CreateFwuDevice(UsbHidDeviceInfo hidDeviceInfo, IDeviceFwuInfoRepository deviceInfo);

        RecoverableDevice CreateRecoverableDevice(int vid, int pid, string deviceInfoXmlFile);

        RecoverableDevice CreateRecoverableDevice(VendorId vendorId, ProductId productId, IDeviceFwuInfoRepository deviceInfo);

        FwuOtaDevice CreateOtaDevice(int dfuVid, int dfuPid, string deviceInfoXmlFile, Address targetGnpAddress);

        FwuOtaDevice CreateOtaDevice(VendorId dfuVendorId, ProductId dfuProductId, IDeviceFwuInfoRepository deviceInfo, Address targetGnpAddress);
    }
}
