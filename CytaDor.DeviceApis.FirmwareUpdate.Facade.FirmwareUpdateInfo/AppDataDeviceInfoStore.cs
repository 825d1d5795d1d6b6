/*
 * Keeps extra device firmware-update info XML files in the directory named by the settings.
 * Callers can list the files, add one as a dated copy, or delete them all. The directory is
 * created on the first add. Listing or clearing a missing directory returns nothing rather than
 * failing.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public class AppDataDeviceInfoStore : IDeviceInfoStore
    {
        private readonly IFirmwareUpdateInfoSettings appSettings;

        public AppDataDeviceInfoStore(IFirmwareUpdateInfoSettings appSettings)
        {
            this.appSettings = appSettings;
        }

        public IEnumerable<string> GetDeviceFwuInfoFiles()
        {
            if (!Directory.Exists(appSettings.FirmwareUpdateInfoPath))
            { return Enumerable.Empty<string>(); }

            // Only the top level of the directory is listed, and only names ending in .xml.
            return Directory.EnumerateFiles(appSettings.FirmwareUpdateInfoPath, "*.xml");
        }

        public void AddDeviceFwuInfoFile(string deviceInfoXmlFilename)
        {
            var originalFileName = Path.GetFileName(deviceInfoXmlFilename);
            // Uses the local date, so the prefix follows the machine's time zone.
            var date = System.DateTime.Now.ToString("yyyy-MM-dd");

            var index = 1;
            string newFilename;
            // Picks the first free name of the form "<date>.<n> <original name>", starting at n =
            // 1. Adding info.xml twice on one day gives "yyyy-MM-dd.1 info.xml", then
            // "yyyy-MM-dd.2 info.xml".
            do
            {
                var newFileName = $"{date}.{index} {originalFileName}";
                newFilename = Path.Combine(appSettings.FirmwareUpdateInfoPath, newFileName);
                index++;

            } while (File.Exists(newFilename));

            if (!Directory.Exists(appSettings.FirmwareUpdateInfoPath))
            {
                Directory.CreateDirectory(appSettings.FirmwareUpdateInfoPath);
            }

            // File.Copy does not overwrite; the name was checked as free in the loop above.
            File.Copy(deviceInfoXmlFilename, newFilename);
        }

        public ClearResult Clear()
        {
            if (!Directory.Exists(appSettings.FirmwareUpdateInfoPath))
            {
                return new ClearResult(0);
            }

            var directoryInfo = new DirectoryInfo(appSettings.FirmwareUpdateInfoPath);
            // Only .xml files at the top level are deleted and counted; other files and
            // subdirectories stay.
            var files = directoryInfo.GetFiles("*.xml");

            foreach (var fileInfo in files)
            {
                fileInfo.Delete();
            }

            return new ClearResult(files.Length);
        }
    }
}
