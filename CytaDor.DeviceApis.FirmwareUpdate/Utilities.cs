/*
 * Maps precondition codes to fixed English text for display. A code without a case here gets an
 * empty string, unlike ProgressReporter, which falls back to a generic message. Some codes are
 * worded differently here than in ProgressReporter, so the same condition can read differently
 * depending on which path reports it.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public static class Utilities
    {
        public static string GetEnglishPreconditionText(PreconditionStatusCode status)
        {
            // This empty default is returned for any code without a case, for example
            // ChargingCradleBatteryLevelTooLow or StartUpdateDeniedByDevice, so callers should not
            // expect text for every code.
            var result = string.Empty;
            switch (status)
            {
                // Has text here, though ProtocolPreconditionStatus never stores this code; it only
                // matters when a caller passes it in directly.
                case PreconditionStatusCode.ReadyForUpdate:
                    result = "Ready for update";
                    break;
                case PreconditionStatusCode.NewInstanceRequired:
                    result = "New firmware updater instance required";
                    break;
                // ProgressReporter words this same code as "Firmware is already up-to-date".
                case PreconditionStatusCode.FirmwareAlreadyUpToDate:
                    result = "Device firmware is up-to-date";
                    break;
                case PreconditionStatusCode.FirmwareFileNotFound:
                    result = "Firmware file not found";
                    break;
                case PreconditionStatusCode.UnzipFailed:
                    result = "Unzip failed";
                    break;
                case PreconditionStatusCode.InvalidBuildVector:
                    result = "Invalid firmware file";
                    break;
                case PreconditionStatusCode.InvalidFileFormat:
                    result = "Invalid file format";
                    break;
                case PreconditionStatusCode.InvalidFileComment:
                    result = "Invalid file comment";
                    break;
                case PreconditionStatusCode.TargetMatchCheckFailed:
                    result = "Unable to verify firmware match";
                    break;
                case PreconditionStatusCode.TargetMismatch:
                    result = "Firmware does not match device type";
                    break;
                case PreconditionStatusCode.UpToDateCheckFailed:
                    result = "Unable to check device firmware version(s)";
                    break;
                case PreconditionStatusCode.HeadsetNotDocked:
                    result = "Headset not docked";
                    break;
                case PreconditionStatusCode.SubtargetsNotResponding:
                    result = "Device sub-targets not responding";
                    break;
                case PreconditionStatusCode.RegionNotFoundInBuildVector:
                    result = "Region not found in firmware file";
                    break;
                case PreconditionStatusCode.TuneRegionNotFoundInBuildVector:
                    result = "Tune region not found in firmware file";
                    break;
                case PreconditionStatusCode.LanguageNotFoundInBuildVector:
                    result = "Language not found in firmware file";
                    break;
                case PreconditionStatusCode.MultipleDevicesInFwuMode:
                    result = "Multiple attached Fenlario devices in FW update mode";
                    break;
                case PreconditionStatusCode.FailedToLoadFwuDriver:
                    result = "Failed to load FW update driver";
                    break;
                // Same text as ProgressReporter uses for this code.
                case PreconditionStatusCode.BatteryLevelTooLowForOtaUpdate:
                    result = "Battery level is too low to perform over-the-air update";
                    break;
            }

            return result;
        }
    }
}
