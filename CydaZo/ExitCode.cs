/*
 * Lists the outcome values, each numbered by hand from 0 to 45. Every member except Success
 * carries a System.ComponentModel Description attribute, whose text can be read through reflection
 * as a readable message. Because the numbers are explicit, reordering members changes nothing, but
 * renumbering one changes what any stored or compared value means. A new member takes the next
 * free number, 46. Success alone is zero, so code that tests only for zero treats the qualified
 * successes 25, 26 and 28 as failures.
 */
using System.ComponentModel;

namespace CydaZo
{
    public enum ExitCode
    {
        Success = 0,
        [Description("A firmware update is already in progress. Only one firmware update can be running at a time.")]
        AlreadyRunning = 1,
        [Description("One or more required arguments are missing.")]
        MissingArguments = 2,
        [Description("One or more arguments are invalid.")]
        InvalidArguments = 3,
        /// <summary>
        /// Codes 4 and 5 both describe an invalid firmware file; only code 4 also covers a file
        /// that does not exist.
        /// </summary>
        [Description("The specified firmware file does not exist or is invalid.")]
        CannotOpenFirmwareFile = 4,
        [Description("The specified firmware file is invalid.")]
        InvalidFirmwareFile = 5,
        [Description("The specified firmware file does not match the device.")]
        FirmwareFileDoesNotMatchDevice = 6,
        [Description("Failed to initialize device manager.")]
        FailedToInitializeDeviceManager = 7,
        [Description("No matching device attached.")]
        NoMatchingDeviceAttached = 8,
        [Description("Failed to create firmware updater.")]
        FailedToCreateFirmwareUpdater = 9,
        /// <summary>
        /// Codes 10 and 11 separate a headset that is not docked from one that is not connected.
        /// </summary>
        [Description("Headset not docked.")]
        HeadsetNotDocked = 10,
        [Description("Headset not connected.")]
        HeadsetNotConnected = 11,
        [Description("Failed to load DFU driver.")]
        FailedToLoadDfuDriver = 12,
        /// <summary>
        /// Codes 13 to 15 concern the build vector information in the firmware file: region,
        /// language, and format.
        /// </summary>
        [Description("The specified region is not supported by the firmware.")]
        RegionNotFoundInBuildVector = 13,
        [Description("The specified language is not supported by the firmware.")]
        LanguageNotFoundInBuildVector = 14,
        [Description("The information in the specified firmware file is not in a valid format.")]
        InvalidBuildVector = 15,
        [Description("Preconditions not satisfied.")]
        PreconditionsNotSatisfied = 16,
        [Description("Failed to start firmware update.")]
        FailedToStartFwUpdate = 17,
        [Description("Firmware update failed.")]
        FirmwareUpdateFailed = 18,
        [Description("Return to normal mode timeout.")]
        ReturnToNormalModeTimeout = 19,
        [Description("The DeviceInfo.xml file could not be found.")]
        DeviceInfoXmlFileNotFound = 20,
        /// <summary>
        /// SaveFirmwareUpdateInfoCommand returns this value for any failure while adding update
        /// info, not only for XML syntax errors.
        /// </summary>
        [Description("The DeviceInfo.xml file is invalid.")]
        DeviceInfoXmlFileSyntaxError = 21,
        [Description("The device firmware is already up to date.")]
        FirmwareAlreadyUpToDate = 22,
        [Description("The device is on a newer firmware and downgrading is not allowed.")]
        DowngradeNotAllowed = 23,
        [Description("Firmware update not supported by this version")]
        FirmwareUpdateNotSupportedByThisVersion = 24,
        /// <summary>
        /// Codes 25, 26 and 28 report an update that succeeded but needs follow-up, yet they are
        /// non-zero like the failures.
        /// </summary>
        [Description("Firmware update was successful, but a power cycle of the device is required.")]
        SuccessButPowerCycleRequired = 25,
        [Description("Firmware update was successful, but the serial number could not be updated.")]
        SuccessButSerialNumberUpdateFailed = 26,
        [Description("An unexpected error occurred.")]
        UnknownError = 27,
        [Description("Firmware update was successful, but earbuds must be placed in cradle.")]
        SuccessButEarbudsMustBePlacedInCradle = 28,
        [Description("The battery level of the device is too low for an Over-the-Air update.")]
        BatteryLevelTooLowForOtaUpdate = 29,
        [Description("The device could not be updated Over-the-Air. Please connect a USB cable.")]
        FailedToCreateOtaFwUpdaterConnectUsbCable = 30,
        [Description("The device does not support firmware update.")]
        FirmwareUpdateNotSupportedForThisDevice = 31,
        /// <summary>
        /// Codes 32 to 34 and 38 share one description stating they are not used on the Windows
        /// platform.
        /// </summary>
        [Description("Not used on the Windows platform.")]
        SystemExtensionNeedsUserApproval = 32,
        [Description("Not used on the Windows platform.")]
        SystemExtensionNeedsReboot = 33,
        [Description("Not used on the Windows platform.")]
        SystemExtensionActivationFailed = 34,
        /// <summary>
        /// Codes 35 and 36 separate identification parameters that conflict from parameters that
        /// match more than one device.
        /// </summary>
        [Description("The provided device identification parameters are in conflict with each other.")]
        ConflictingDeviceIds = 35,
        [Description("Multiple devices match the provided device identification parameters.")]
        AmbiguousDeviceIds = 36,
        [Description("Firmware update of the device is not supported on ARM processor.")]
        FirmwareUpdateNotSupportedOnArmProcessor = 37,
        [Description("Not used on the Windows platform.")]
        AccessToVolumeDenied  = 38,
        [Description("Could not create log file in specified directory.")] 
        FailedToCreateLogFile = 39,
        [Description("The device is currently busy in a call or streaming. Firmware update aborted.")]
        DeviceBusy  = 40,
        [Description("Firmware update was canceled as the USB mass storage device could not be detected.")]
        FailedToDetectUsbMassStorageDevice = 41,
        [Description("The battery level of the charging case is too low to run the update.")]
        ChargingCaseBatteryLevelTooLow = 42,  
        /// <summary>
        /// Codes 43 to 45 concern whether a requested protocol or a deferred update is supported.
        /// </summary>
        [Description("The specified firmware update protocol is not supported by the device.")]
        UnsupportedProtocol = 43,
        [Description("The specified firmware update protocol is not supported over the current connection.")]
        ProtocolNotSupportedOverConnection = 44,
        [Description("The device does not support deferred firmware update.")]
        DeferUpdateNotSupportedForThisDevice = 45,
    }
}
