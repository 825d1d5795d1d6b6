/*
 * Defines an enumerable set of device records that can be merged with another set, optionally
 * filtered by updater version, and queried by USB vendor and product ID in normal or DFU mode.
 */
using System.Collections.Generic;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public interface IDeviceFwuInfoRepository : IEnumerable<Device>
    {
        IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other, global::System.Version firmwareUpdaterVersion);

        IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other);

        bool IsKnown(VendorId vendorId, ProductId productId);

        IEnumerable<Device> GetDevices(VendorId vendorId, ProductId productId);

        IEnumerable<Device> GetDfuDevices(VendorId vendorId, ProductId productId);
    }
}
