/*
 * Parses HID-enumerated instance paths by reusing the USB path parser with the HID enumerator, so
 * a matching path becomes a HidDeviceInstanceId with vendor, product and serial and any other path
 * stays a plain DeviceInstanceId.
 */
namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A HID device instance path, HID\VID_xxxx&amp;PID_xxxx[&amp;MI_nn…]\instance.
    /// </summary>
    public class HidDeviceInstanceId : UsbDeviceInstanceId
    {
        private HidDeviceInstanceId(string value, VendorId vendorId, ProductId productId, string instance)
            : base(DeviceEnumerator.Hid, value, vendorId, productId, instance)
        {
        }

        public static DeviceInstanceId ParseId(string value) =>
            Parse(value, DeviceEnumerator.Hid, (vendorId, productId, instance) =>
                new HidDeviceInstanceId(value, vendorId, productId, instance));
    }
}
