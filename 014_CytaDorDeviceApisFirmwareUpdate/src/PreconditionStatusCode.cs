namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Reasons an update may or may not start; ReadyForUpdate is zero, so a default value means
    /// ready.
    /// </summary>
    public enum PreconditionStatusCode
    {
        ReadyForUpdate = 0,
        /// <summary>
        /// The checker cannot be used again, so a new instance has to be created before checking
        /// again.
        /// </summary>
        NewInstanceRequired,
        FirmwareAlreadyUpToDate,
        FirmwareFileNotFound,
        UnzipFailed,
        InvalidBuildVector,
        InvalidFileFormat,
        InvalidFileComment,
        TargetMatchCheckFailed,
        TargetMismatch,
        UpToDateCheckFailed,
        HeadsetNotDocked,
        SubtargetsNotResponding,
        RegionNotFoundInBuildVector,
        MultipleDevicesInFwuMode,
        FailedToLoadFwuDriver,
        LanguageNotFoundInBuildVector,
        StartUpdateDeniedByDevice,
        HeadsetNotConnected,
        UnableToConnectToTargetDevice,
        BatteryLevelTooLowForOtaUpdate,
        ChargingCradleBatteryLevelTooLow,
        FirmwareUpdateNotSupportedOnArmProcessor,
        TuneRegionNotFoundInBuildVector
    }
}
