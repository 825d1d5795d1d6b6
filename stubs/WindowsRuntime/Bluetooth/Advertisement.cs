// Stand-in for Windows.Devices.Bluetooth.Advertisement (Windows Runtime). Callers import the
// namespace but call nothing in it; BluetoothLEAdvertisement is there so that the namespace exists.
namespace Windows.Devices.Bluetooth.Advertisement
{
    public sealed class BluetoothLEAdvertisement
    {
        private BluetoothLEAdvertisement()
        {
        }
    }
}
