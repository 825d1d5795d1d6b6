/*
 * Holds a fixed set of device records and finds them by USB vendor and product ID, in normal or
 * DFU mode. Merging never changes either side: it builds a new collection with this one's devices
 * first and appends only those from the other that match none of them, so the first source wins on
 * conflict. The version overload first drops devices whose minimum updater version is above the
 * given one.
 */
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class DeviceFwuInfoCollection : IDeviceFwuInfoRepository
    {
        private readonly IReadOnlyCollection<Device> devices;

        public DeviceFwuInfoCollection(IEnumerable<Device> devices)
        {
            // Snapshotting runs the parser's lazy query exactly once and keeps the set
            // unchangeable afterwards.
            this.devices = devices.ToArray();
        }

        public IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other, global::System.Version firmwareUpdaterVersion)
        {
            // Example: with updater 2.1, a device needing 2.0 or no version is kept, and one
            // needing 3.0 is dropped.
            return this.MergeWith(new DeviceFwuInfoCollection(other.Where(d => firmwareUpdaterVersion.CompareTo(d.MinFwuAppVersion) >= 0)));
        }

        public IDeviceFwuInfoRepository MergeWith(IDeviceFwuInfoRepository other)
        {
            var newDevices = new List<Device>();
            // Incoming devices are checked only against this collection, not against each other,
            // so duplicates within other are all kept.
            foreach (var d in other)
            {
                if (!HasDevice(d))
                {
                    newDevices.Add(d);
                }
            }

            return new DeviceFwuInfoCollection(devices.Concat(newDevices));
        }

        /// <summary>
        /// Vendor and product ID must match; product type must also match unless either side is
        /// None, which acts as a wildcard, so an existing None entry blocks an incoming type 0x12
        /// with the same IDs.
        /// </summary>
        private bool HasDevice(Device device) => devices.Any(existing => existing.VendorId == device.VendorId && existing.ProductId == device.ProductId && (existing.ProductTypeId == device.ProductTypeId || existing.ProductTypeId == ProductTypeId.None || device.ProductTypeId == ProductTypeId.None));

        public IEnumerable<Device> GetDevices(VendorId vendorId, ProductId productId)
        {
            return devices.Where(d => d.ProductId == productId && d.VendorId == vendorId);
        }

        public IEnumerable<Device> GetDfuDevices(VendorId vendorId, ProductId productId)
        {
            return devices.Where(d => d.DfuProductId == productId && d.DfuVendorId == vendorId);
        }

        public IEnumerator<Device> GetEnumerator() => devices.GetEnumerator();

        public bool IsKnown(VendorId vendorId, ProductId productId)
        {
            // Known if the IDs match either a normal-mode or a DFU-mode entry.
            return GetDevices(vendorId, productId).Any() || GetDfuDevices(vendorId, productId).Any();
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
