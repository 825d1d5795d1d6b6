/*
 * Exception with a fixed message saying the operation failed because the device was removed.
 */
namespace CytaDor.DeviceApis.UsbHidDevices
{
    public class DeviceRemovedException : System.Exception
    {
        public DeviceRemovedException() : base("The operation cannot be completed, the device has been removed")
        {
        }
    }
}
