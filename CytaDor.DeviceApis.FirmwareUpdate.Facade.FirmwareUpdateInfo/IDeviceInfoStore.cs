/*
 * Keeps a list of device firmware update info files that can be enumerated, extended and cleared.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo
{
    public interface IDeviceInfoStore
    {
        IEnumerable<string> GetDeviceFwuInfoFiles();
        void AddDeviceFwuInfoFile(string deviceInfoXmlFilename);
        ClearResult Clear();
    }
}
