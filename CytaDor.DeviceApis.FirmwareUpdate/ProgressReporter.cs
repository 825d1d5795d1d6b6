/*
 * Wraps a progress callback and turns failures into final reports. Error always reports 0 percent
 * with updateEnded set to true, and the named helpers route dongle removal, unmet preconditions
 * and timeouts through it with fixed messages. When the handler is null, every call does nothing.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class ProgressReporter
    {
        private readonly FirmwareUpdateProgressHandler reportHandle;

        public ProgressReporter(FirmwareUpdateProgressHandler reportHandle)
        {
            this.reportHandle = reportHandle;
        }

        /// <summary>
        /// Passes all four values to the handler unchanged; only Error and its helpers force the
        /// update to count as ended.
        /// </summary>
        public void Progress(int percentCompleted, FirmwareUpdateProgressStatus errorStatus, bool updateEnded, string message)
        {
            reportHandle?.Invoke(percentCompleted, errorStatus, updateEnded, message);
        }

        public void Error(FirmwareUpdateProgressStatus errorStatus, string message)
        {
            reportHandle?.Invoke(0, errorStatus, true, message);
        }

        public void DongleDisconnected()
        {
            Error(FirmwareUpdateProgressStatus.DeviceRemoved, "Dongle disconnected");
        }

        public void PreconditionNotMet(PreconditionStatusCode statusCode)
        {
            Error(FirmwareUpdateProgressStatus.PreconditionsNotFulfilled, GetPreconditionMessage(statusCode));
        }

        /// <summary>
        /// Only six codes get their own text; any other code, such as TargetMismatch, falls back to
        /// the generic message below.
        /// </summary>
        private string GetPreconditionMessage(PreconditionStatusCode statusCode)
        {
            switch (statusCode)
            {
                case PreconditionStatusCode.BatteryLevelTooLowForOtaUpdate:
                    return "Battery level is too low to perform over-the-air update";
                case PreconditionStatusCode.ChargingCradleBatteryLevelTooLow:
                    return "Charging Cradle battery level too low.";
                case PreconditionStatusCode.FirmwareAlreadyUpToDate:
                    return "Firmware is already up-to-date";
                case PreconditionStatusCode.LanguageNotFoundInBuildVector:
                    return "Language not found in firmware file";
                case PreconditionStatusCode.NewInstanceRequired:
                    return "New instance required to start firmware update again";
                case PreconditionStatusCode.StartUpdateDeniedByDevice:
                    return "Start update denied by headset";
            }
            return "Preconditions are not fulfilled";
        }

        /// <summary>
        /// A timeout is reported as UpdateFailed, not as a separate status.
        /// </summary>
        public void Timeout()
        {
            Error(FirmwareUpdateProgressStatus.UpdateFailed, "Firmware update timeout");
        }
    }
}
