/*
 * Supplies the filename of the device information XML file.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public interface IDeviceInfoConfiguration
    {
        string DeviceInfoXmlFilename { get; }
    }
}
