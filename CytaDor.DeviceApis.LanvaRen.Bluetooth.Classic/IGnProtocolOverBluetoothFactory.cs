using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Classic;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic
{
    /// <summary>
    /// Opens GN protocol connections to Bluetooth Classic devices.
    /// </summary>
    public interface IGnProtocolOverBluetoothFactory
    {
        Task<IGnProtocol> CreateAsync(BluetoothDevice device);
    }
}
