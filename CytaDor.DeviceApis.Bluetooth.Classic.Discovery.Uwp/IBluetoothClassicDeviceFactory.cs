using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp;

namespace CytaDor.DeviceApis.Bluetooth.Classic.Discovery.Uwp
{
    /// <summary>
    /// Builds Bluetooth Classic devices from the association endpoints the hub's watcher reports.
    /// </summary>
    public interface IBluetoothClassicDeviceFactory : IBluetoothDeviceFactory<BluetoothDevice, DeviceId>
    {
    }
}
