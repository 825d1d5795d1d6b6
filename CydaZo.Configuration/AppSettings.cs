/*
 * Supplies per-user storage paths: a data folder under the local application data directory, with
 * the firmware update info folder nested inside it.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using System.IO;
using static System.Environment;

namespace CydaZo.Configuration
{
    public class AppSettings : IFirmwareUpdateInfoSettings
    {
        public static readonly string UserDataPath =
            Path.Combine(GetFolderPath(SpecialFolder.LocalApplicationData), @"Fenlario\CydaZo");

        public string FirmwareUpdateInfoPath { get; } = Path.Combine(UserDataPath, "FirmwareUpdateInfo");
    }
}
