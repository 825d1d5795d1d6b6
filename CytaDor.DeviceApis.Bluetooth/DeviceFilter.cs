using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth
{
    /// <summary>
    /// Filters Bluetooth devices by their vendor id.
    /// </summary>
    public sealed class DeviceFilter : IDeviceFilter
    {
        /// <summary>
        /// Keeps every device.
        /// </summary>
        public static readonly IDeviceFilter AllowAll = new DeviceFilter(null);

        /// <summary>
        /// Null allows every vendor.
        /// </summary>
        private readonly HashSet<VendorId> vendorIds;

        private DeviceFilter(IEnumerable<VendorId> vendorIds)
        {
            this.vendorIds = vendorIds == null ? null : new HashSet<VendorId>(vendorIds);
        }

        /// <summary>
        /// Keeps only devices whose vendor id is one of these.
        /// </summary>
        public static IDeviceFilter AllowVendorIds(params VendorId[] vendorIds) =>
            new DeviceFilter(vendorIds ?? Enumerable.Empty<VendorId>());

        public bool AcceptDevice<TId>(BluetoothDevice<TId> device) where TId : IDeviceId =>
            vendorIds == null || vendorIds.Contains(device.VendorId);
    }
}
