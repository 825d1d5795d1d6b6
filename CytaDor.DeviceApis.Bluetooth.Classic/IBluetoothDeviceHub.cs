using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth.Classic
{
    /// <summary>
    /// The hub of paired Bluetooth Classic devices.
    /// </summary>
    public interface IBluetoothDeviceHub : IDeviceHub<BluetoothDevice, DeviceId>
    {
    }
}
