/*
 * Outcome of an update run. Ok returns a base instance whose Success is true, and Failed returns a
 * FirmwareUpdateError carrying the status and message; the protected constructor limits creation
 * to these factories and subclasses.
 */
using CytaDor.DeviceApis.FirmwareUpdate;

namespace CydaZo.FirmwareUpdate
{
    public class FirmwareUpdateResult
    {
        public static FirmwareUpdateResult Ok()
        {
            return new FirmwareUpdateResult();
        }

        public static FirmwareUpdateResult Failed(FirmwareUpdateProgressStatus status, string message)
        {
            return new FirmwareUpdateError(status, message);
        }

        protected FirmwareUpdateResult(){}

        public virtual bool Success => true;
    }
}
