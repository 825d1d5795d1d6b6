using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.Bluetooth
{
    /// <summary>
    /// Decides which discovered Bluetooth devices a hub keeps and announces.
    /// </summary>
    public interface IDeviceFilter
    {
        bool AcceptDevice<TId>(BluetoothDevice<TId> device) where TId : IDeviceId;
    }
}
