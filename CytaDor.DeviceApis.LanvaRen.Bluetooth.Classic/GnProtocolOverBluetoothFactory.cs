using System.Threading.Tasks;
using CytaDor.DeviceApis.Bluetooth.Classic;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic
{
    /// <summary>
    /// Each call opens a new connection to the device; the caller owns and disposes it.
    /// </summary>
    public class GnProtocolOverBluetoothFactory : IGnProtocolOverBluetoothFactory
    {
        public Task<IGnProtocol> CreateAsync(BluetoothDevice device)
        {
            return device.OpenGnpConnectionAsync();
        }
    }
}
