/*
 * Tests whether every firmware file in a build vector sets a Sitel HID target, a GNP address and
 * an update order.
 */
using System.Linq;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    internal static class Helpers
    {
        public static bool IsBuildVectorValidForGenericUpdate(FirmwareBuildVector buildVectorInfo)
        {
            // All returns true for an empty file list, so a vector without files passes.
            return buildVectorInfo.FirmwareFiles.All(
                file => 
                    file.SitelHidFwuTargetId != null 
                    && file.TargetGnpAddress != null 
                    && file.UpdateOrder != null);
        }

    }
}
