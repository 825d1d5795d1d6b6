/*
 * Declares a factory method that produces device interface enumerators.
 */
namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IDeviceInterfaceEnumeratorFactory
    {
        IDeviceInterfaceEnumerator CreateInterfaceEnumerator();
    }
}
