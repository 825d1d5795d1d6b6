/*
 * A Bluetooth Classic device identified by a DeviceId. Its connection methods open a serial-port
 * connection to the inherited Address through BluetoothConnection, either blocking or awaited.
 */
#pragma warning disable CA1034 // Nested types should not be visible

using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    public class BluetoothDevice : BluetoothDevice<DeviceId>
    {
        public BluetoothDevice(
            DeviceId id,
            BluetoothAddress address,
            string name,
            VendorId vendorId,
            ProductId productId)
            : base(id, address, name, vendorId, productId)
        {
        }

        /// <summary>
        /// Each call opens a new connection that the caller must dispose, and failures surface as
        /// the SocketException from the third attempt.
        /// </summary>
        public IBluetoothConnection OpenConnection()
            => BluetoothConnection.Create(Address);

        public async Task<IBluetoothConnection> OpenConnectionAsync()
            => await BluetoothConnection.CreateAsync(Address);
    }
}
