/*
 * Builds a typed Bluetooth device from a DeviceInformation asynchronously, and the retrying
 * implementation takes an empty Option to mean the endpoint information is incomplete and tries
 * again.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public interface IBluetoothDeviceFactory<TDevice, TId> where TDevice : BluetoothDevice<TId> where TId : IDeviceId
    {
        Task<Option<TDevice>> CreateAsync(DeviceInformation deviceInformation);
    }
}
