/*
 * Carries the number of XML files removed by AppDataDeviceInfoStore.Clear, which is zero when its
 * directory is absent.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public class ClearResult
    {
        public int DeletedFiles { get; }

        public ClearResult(int deletedFiles)
        {
            DeletedFiles = deletedFiles;
        }
    }
}
