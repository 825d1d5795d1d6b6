/*
 * Signature of updater progress callbacks: percent done, status, end flag and message.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public delegate void FirmwareUpdateProgressHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message);
}
