/*
 * Supplies the DeviceQuery that device matching runs against.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
namespace CydaZo.Matching
{
    public interface IDeviceQueryProvider
    {
        DeviceQuery GetDeviceQuery();
    }
}
