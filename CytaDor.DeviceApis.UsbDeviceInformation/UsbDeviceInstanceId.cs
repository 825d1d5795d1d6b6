using System;
using System.Text.RegularExpressions;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A USB device instance path, USB\VID_xxxx&amp;PID_xxxx[&amp;MI_nn]\instance, with its ids parsed.
    /// </summary>
    public class UsbDeviceInstanceId : DeviceInstanceId
    {
        private static readonly Regex IdPattern = new Regex(
            @"^[^\\]+\\VID_(?<vid>[0-9A-F]{4})&PID_(?<pid>[0-9A-F]{4})[^\\]*\\(?<instance>.*)$",
            RegexOptions.IgnoreCase);

        protected UsbDeviceInstanceId(DeviceEnumerator enumerator, string value, VendorId vendorId,
            ProductId productId, string instance)
            : base(enumerator, value)
        {
            VendorId = vendorId;
            ProductId = productId;
            // Only a device's own instance part is its serial number; an interface or a device
            // without serial has a generated one that contains '&'.
            SerialNumber = instance.Contains("&") ? SerialNumber.Invalid : SerialNumber.Parse(instance);
        }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public SerialNumber SerialNumber { get; }

        public new static DeviceInstanceId Parse(string value) =>
            Parse(value, DeviceEnumerator.Usb, (vendorId, productId, instance) =>
                new UsbDeviceInstanceId(DeviceEnumerator.Usb, value, vendorId, productId, instance));

        /// <summary>
        /// The id that create makes from the parsed ids, or a plain DeviceInstanceId for a path
        /// without them.
        /// </summary>
        protected static DeviceInstanceId Parse(string value, DeviceEnumerator enumerator,
            Func<VendorId, ProductId, string, UsbDeviceInstanceId> create)
        {
            var match = IdPattern.Match(value);
            if (!match.Success)
            {
                return new DeviceInstanceId(enumerator, value);
            }

            return create(new VendorId(Convert.ToInt32(match.Groups["vid"].Value, 16)),
                new ProductId(Convert.ToInt32(match.Groups["pid"].Value, 16)),
                match.Groups["instance"].Value);
        }
    }
}
