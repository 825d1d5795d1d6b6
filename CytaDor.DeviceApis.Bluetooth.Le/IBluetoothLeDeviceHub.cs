using System;
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    /// <summary>
    /// The hub of Bluetooth LE devices; it also reports devices it saw but could not create.
    /// </summary>
    public interface IBluetoothLeDeviceHub : IDeviceHub<BluetoothLeDevice, BluetoothLeDeviceId>
    {
        event EventHandler<DeviceDiscoveryErrorEventArgs> DeviceDiscoveryError;
    }
}
