/*
 * Exposes one read-only flag; implementations decide when the update counts as done.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal interface IUpdateDoneDetector
    {
        bool UpdateDone { get; }
    }
}
