/*
 * Lists attached USB and HID device info filtered by vendor ids, and checks whether a device with
 * a given vendor and product id is attached.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceInfoService
    {
        DeviceCollection<UsbDeviceInfo> GetAttachedUsbDevices(params VendorId[] vendorIds);
        DeviceCollection<UsbHidDeviceInfo> GetAttachedHidDevices(params VendorId[] vendorIds);
        bool IsAttached(VendorId vendorId, ProductId productId);
    }
}
