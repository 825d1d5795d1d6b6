/*
 * Lists attached HID device info for given vendor ids and checks whether a device with a given
 * vendor and product id is attached.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbHidDeviceInfoService
    {
        DeviceCollection<UsbHidDeviceInfo> GetAttachedHidDevices(params VendorId[] vendorIds);

        bool IsAttached(VendorId vendorId, ProductId productId);
    }
}
