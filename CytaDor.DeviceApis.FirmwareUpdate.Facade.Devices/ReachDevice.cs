/*
 * Immutable record of a device's vendor id, product id and serial number. All three are set once
 * in the constructor and exposed through get-only properties.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices
{
    public class ReachDevice
    {
        public VendorId VendorId { get; }
        public ProductId ProductId { get; }
        public SerialNumber SerialNumber { get; }

        public ReachDevice(VendorId vendorId, ProductId productId, SerialNumber serialNumber)
        {
            VendorId = vendorId;
            ProductId = productId;
            SerialNumber = serialNumber;
        }
    }
}
