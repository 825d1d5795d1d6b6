/*
 * Exposes a device property's identifier and its value as an untyped object.
 */
namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public interface IProperty
    {
        PropertyId Id { get; }

        object GetValue();
    }
}
