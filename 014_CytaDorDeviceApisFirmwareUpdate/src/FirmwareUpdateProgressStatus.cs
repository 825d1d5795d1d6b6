namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public enum FirmwareUpdateProgressStatus
    {
        PreconditionsNotFulfilled,
        HeadsetNotDocked,
        DeviceRemoved,
        UpdateInProgress,
        ReturnToNormalModeFailed,
        UpdateFailed,
        UpdateCompleted,
        UsbMassStorageDeviceNotDetected
    }
}
