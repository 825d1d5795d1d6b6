/*
 * Turns a Windows device-enumeration record for a Bluetooth Classic device into an optional
 * BluetoothDevice. CreateAsync reads the address, vendor ID and product ID from the record's
 * property bag, and returns None when the address or either ID is missing. The work is synchronous
 * and the result is wrapped in an already-completed task.
 */
using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.ModelBase;
using System.Threading.Tasks;
using Win = Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Classic.Discovery.Uwp
{
    public class BluetoothClassicDeviceFactory : IBluetoothClassicDeviceFactory
    {
        public Task<Option<BluetoothDevice>> CreateAsync(Win.DeviceInformation deviceInformation)
        {
            var id = new DeviceId(deviceInformation.Id);
            var addressProp = deviceInformation.Properties["System.Devices.Aep.DeviceAddress"];
            BluetoothAddress? deviceAddress = ParseBluetoothAddress(addressProp);
            if (deviceAddress is null)
                return Task.FromResult(Option.None<BluetoothDevice>());
            
            ushort? vendorId = GetId(deviceInformation.Properties["System.DeviceInterface.Bluetooth.VendorId"]);
            ushort? productId = GetId(deviceInformation.Properties["System.DeviceInterface.Bluetooth.ProductId"]);
            // Both IDs are needed because the device carries them as non-null VendorId and
            // ProductId values.
            if (vendorId is null || productId is null)
                return Task.FromResult(Option.None<BluetoothDevice>());

            return Task.FromResult(Option.Some(new BluetoothDevice(id, deviceAddress, deviceInformation.Name, new VendorId(vendorId.Value), new ProductId(productId.Value))));
        }

        private static BluetoothAddress? ParseBluetoothAddress(object addressProperty)
        {
            // Any property value that is not a string, including null, is treated as no address.
            if (addressProperty is string addressString)
                return BluetoothAddress.Parse(addressString.Replace(":", "")).SomeOrDefault();
            
            return null;
        }

        private static ushort? GetId(object idProperty)
        {
            // A present value is unboxed straight to ushort, so it must hold a boxed ushort; any
            // other boxed type makes the cast throw.
            if (idProperty is not null)
                return (ushort)idProperty;
            
            return null;
        }
    }
}
