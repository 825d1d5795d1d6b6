/*
 * Holds a fixed array of devices, taken when the collection is built, and reports the count, the
 * devices in turn, and whether a given product id is among them.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.UsbDeviceInformation
{
    /// <summary>
    /// A snapshot of attached devices.
    /// </summary>
    public class DeviceCollection<TDevice> : IReadOnlyCollection<TDevice>
        where TDevice : UsbDeviceInfo
    {
        private readonly IReadOnlyCollection<TDevice> devices;

        public DeviceCollection(IEnumerable<TDevice> devices)
        {
            // Copied, so later changes to the source do not show through.
            this.devices = devices.ToArray();
        }

        public int Count => devices.Count;

        /// <summary>
        /// Uses ProductId's == operator. Returns false when no device is held.
        /// </summary>
        public bool Contains(ProductId productId)
        {
            return devices.Any(device => device.ProductId == productId);
        }

        public IEnumerator<TDevice> GetEnumerator()
        {
            return devices.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
