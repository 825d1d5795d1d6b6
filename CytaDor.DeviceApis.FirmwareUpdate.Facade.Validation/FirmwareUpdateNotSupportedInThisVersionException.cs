/*
 * Carries the minimum updater version that a firmware file requires, formatted into the message.
 * BuildVectorValidator throws it when the running updater version is older than that minimum.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class FirmwareUpdateNotSupportedInThisVersionException : FirmwareUpdateException
    {
        public FirmwareUpdateNotSupportedInThisVersionException(Version requiredVersion) : base(String.Format(
            "The selected firmware requires at least version {0} of CydaZo.exe",
            requiredVersion))
        {
        }
    }
}
