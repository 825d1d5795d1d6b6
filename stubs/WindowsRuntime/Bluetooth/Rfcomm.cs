// Stand-in for Windows.Devices.Bluetooth.Rfcomm (Windows Runtime). Callers import the namespace
// but call nothing in it; RfcommServiceId is there so that the namespace exists.
namespace Windows.Devices.Bluetooth.Rfcomm
{
    public sealed class RfcommServiceId
    {
        private RfcommServiceId()
        {
        }
    }
}
