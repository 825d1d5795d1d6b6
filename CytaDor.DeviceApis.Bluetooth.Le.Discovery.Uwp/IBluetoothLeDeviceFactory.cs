using System.Threading.Tasks;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    /// <summary>
    /// Opens the Bluetooth LE device with the given id and reads what a device object needs; None
    /// when no such device exists.
    /// </summary>
    public interface IBluetoothLeDeviceFactory
    {
        Task<Option<BluetoothLeDevice>> CreateAsync(BluetoothLeDeviceId id);
    }
}
