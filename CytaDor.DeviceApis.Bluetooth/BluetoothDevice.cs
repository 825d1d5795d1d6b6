using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.Bluetooth
{
    /// <summary>
    /// A device reached over Bluetooth: the common device data plus its address and vendor id.
    /// </summary>
    public abstract class BluetoothDevice<TId> : Device<TId>
        where TId : IDeviceId
    {
        protected BluetoothDevice(TId id, BluetoothAddress address, string name, VendorId vendorId, ProductId productId)
            : base(id, name, productId)
        {
            Address = address;
            VendorId = vendorId;
        }

        public BluetoothAddress Address { get; }

        public VendorId VendorId { get; }
    }
}
