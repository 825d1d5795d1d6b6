using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Selects USB devices by vendor; an empty vendor list selects every device.
    /// </summary>
    public class UsbDeviceFilter
    {
        public UsbDeviceFilter(params VendorId[] vendorIds)
        {
            VendorIds = (vendorIds ?? new VendorId[0]).ToArray();
        }

        public IReadOnlyList<VendorId> VendorIds { get; }

        public bool Matches(UsbDeviceInstanceId instanceId)
        {
            return VendorIds.Count == 0 || VendorIds.Contains(instanceId.VendorId);
        }
    }
}
