/*
 * Supplies the path where firmware update information is found.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public interface IFirmwareUpdateInfoSettings
    {
        string FirmwareUpdateInfoPath { get; }
    }
}
