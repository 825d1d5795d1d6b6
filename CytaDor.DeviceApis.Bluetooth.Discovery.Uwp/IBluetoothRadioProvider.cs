/*
 * Declares an asynchronous lookup of the default Bluetooth radio, wrapped in an Option that may be
 * empty.
 */
using CytaDor.DeviceApis.ModelBase;
using System.Threading.Tasks;
using Windows.Devices.Radios;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    public interface IBluetoothRadioProvider
    {
        Task<Option<Radio>> GetDefaultBluetoothRadioAsync();
    }
}
