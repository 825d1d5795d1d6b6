/*
 * Names which device event an update is waiting for; None means no wait is pending.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    internal enum WaitState
    {
        None = 0,
        WaitingForFlashEraseCompleted = 1,
        WaitingForPreloadEvent = 2,
        WaitingForTransferVerifiedEvent = 3,
    }
}
