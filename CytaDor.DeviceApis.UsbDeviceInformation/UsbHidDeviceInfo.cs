using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A USB device that has HID top-level collections.
    /// </summary>
    public class UsbHidDeviceInfo : UsbDeviceInfo
    {
        public UsbHidDeviceInfo(string name, VendorId vendorId, ProductId productId, FirmwareVersion firmwareVersion,
            SerialNumber serialNumber, UsbDeviceInstanceId deviceInstanceId,
            IEnumerable<UsbHidDeviceInterfaceInfo> topLevelCollections)
            : base(name, vendorId, productId, firmwareVersion, serialNumber, deviceInstanceId)
        {
            TopLevelCollections = topLevelCollections.ToArray();
        }

        public IReadOnlyList<UsbHidDeviceInterfaceInfo> TopLevelCollections { get; }

        /// <summary>
        /// A device speaks the GN protocol when one of its collections has the GN protocol usage
        /// page.
        /// </summary>
        public bool IsGnProtocolSupported => TopLevelCollections.Any(tlc => tlc.MainUsagePage == UsagePage.GnProtocol);
    }
}
