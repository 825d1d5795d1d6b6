/*
 * A failed firmware update result that carries the progress status and message reported at the end
 * of the update, and whose Success is always false.
 */
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.FirmwareUpdate
{
    internal class FirmwareUpdateError : FirmwareUpdateResult
    {
        public FirmwareUpdateError(FirmwareUpdateProgressStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public FirmwareUpdateProgressStatus Status { get; }
        public string Message { get; }

        public override bool Success => false;
    }
}
