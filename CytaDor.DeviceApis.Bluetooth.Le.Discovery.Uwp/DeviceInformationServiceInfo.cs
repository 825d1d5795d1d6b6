/*
 * Immutable holder of vendor id, product id and firmware version; BluetoothLeUwpDevice passes all
 * three to its base class.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    internal class DeviceInformationServiceInfo
    {
        public DeviceInformationServiceInfo(VendorId vendorId, ProductId productId, FirmwareVersion firmwareVersion)
        {
            VendorId = vendorId;
            ProductId = productId;
            FirmwareVersion = firmwareVersion;
        }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public FirmwareVersion FirmwareVersion { get; }
    }
}
