using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// What the scanner knows of an attached USB device, without opening it.
    /// </summary>
    public class UsbDeviceInfo : IUsbDevice
    {
        public UsbDeviceInfo(string name, VendorId vendorId, ProductId productId, FirmwareVersion firmwareVersion,
            SerialNumber serialNumber, UsbDeviceInstanceId deviceInstanceId)
        {
            Name = name;
            VendorId = vendorId;
            ProductId = productId;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            DeviceInstanceId = deviceInstanceId;
        }

        public string Name { get; }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public FirmwareVersion FirmwareVersion { get; }

        public SerialNumber SerialNumber { get; }

        /// <summary>
        /// The instance id of the USB device itself (USB\VID_xxxx&amp;PID_xxxx\serial), also for a
        /// device reached through one of its HID interfaces.
        /// </summary>
        public UsbDeviceInstanceId DeviceInstanceId { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
