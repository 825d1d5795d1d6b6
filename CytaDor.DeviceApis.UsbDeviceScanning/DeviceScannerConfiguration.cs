using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Which devices a scanner reports and how.
    /// </summary>
    public class DeviceScannerConfiguration
    {
        public static readonly DeviceScannerConfiguration FenlarioDevices = new DeviceScannerConfiguration(VendorId.Fenlario);

        /// <summary>
        /// With no vendors given every USB device is reported.
        /// </summary>
        public DeviceScannerConfiguration(params VendorId[] vendorIds)
        {
            Filter = new UsbDeviceFilter(vendorIds);
        }

        public UsbDeviceFilter Filter { get; }

        /// <summary>
        /// When true, a device with a HID interface is reported through the USB device events as
        /// well as the HID device events; when false, only through the HID device events.
        /// </summary>
        public bool PublishHidAsUsb { get; set; } = true;
    }
}
