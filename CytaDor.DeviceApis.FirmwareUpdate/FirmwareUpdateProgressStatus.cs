/*
 * Lists the update states given to progress callbacks, followed by alias names that share their
 * numbers.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public enum FirmwareUpdateProgressStatus
    {
        /// <summary>
        /// The nine base states take the values 0 to 8 in order, so inserting or reordering them
        /// changes the stored numbers. Value 0 is also the type's default.
        /// </summary>
        PreconditionsNotFulfilled,
        HeadsetNotDocked,
        DeviceRemoved,
        UpdateInProgress,
        ReturnToNormalModeFailed,
        UpdateFailed,
        UpdateCompleted,
        UsbMassStorageDeviceNotDetected,
        UpdateFailedRestartRequired,

        // Names used by the engines and the command line, as aliases of the states above. Every
        // name for a finished update means UpdateCompleted, which the command line calls Ended.
        PreconditionsNotSatisfied = PreconditionsNotFulfilled,
        /// <summary>
        /// Because each alias equals its base value, a switch cannot list both as case labels, and
        /// ToString or Enum.GetName may return any name that shares the value.
        /// </summary>
        Uninitialized = PreconditionsNotFulfilled,
        HeadSetNotDocked = HeadsetNotDocked,
        REQUIRED_INPUT = HeadsetNotDocked,
        DEVICE_REMOVED = DeviceRemoved,
        DeviceDisconnected = DeviceRemoved,
        INTERRUPTED = DeviceRemoved,
        InProgress = UpdateInProgress,
        IN_PROGRESS = UpdateInProgress,
        PerformingUpdate = UpdateInProgress,
        UpgradeSystem = UpdateInProgress,
        Transferring = UpdateInProgress,
        Verifying = UpdateInProgress,
        Erasing = UpdateInProgress,
        ReturnToNormalModeTimeout = ReturnToNormalModeFailed,
        UPDATED = ReturnToNormalModeFailed,
        TransientFailure = ReturnToNormalModeFailed,
        REBOOT_FAILED = ReturnToNormalModeFailed,
        Error = UpdateFailed,
        FAILED = UpdateFailed,
        Failure = UpdateFailed,
        INTERNAL_PROBLEM = UpdateFailed,
        UnrecoverableError = UpdateFailed,
        UpdateAborted = UpdateFailed,
        EraseFailed = UpdateFailed,
        Ended = UpdateCompleted,
        Complete = UpdateCompleted,
        Completed = UpdateCompleted,
        COMPLETED = UpdateCompleted,
        UpdateComplete = UpdateCompleted,
        Finished = UpdateCompleted,
        Done = UpdateCompleted,
        Ok = UpdateCompleted,
        InstallCompleted = UpdateCompleted,
        FailedToDetectUsbMassStorageDevice = UsbMassStorageDeviceNotDetected,
        DeviceNotFound = UsbMassStorageDeviceNotDetected
    }
}
