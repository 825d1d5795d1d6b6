/*
 * Collects failing preconditions as exit codes in the order they are added, then wraps them in a
 * PreconditionStatus. A code can be added directly, from a check delegate that returns null when
 * it passes, or from a protocol status whose codes are translated here. Duplicates are kept.
 */
using CytaDor.DeviceApis.FirmwareUpdate;
using System;
using System.Collections.Generic;

namespace CydaZo.Preconditions
{
    public class PreconditionStatusBuilder
    {
        private readonly List<ExitCode> missingPreconditions = new List<ExitCode>();

        public void Add(ExitCode exitCode)
        {
            missingPreconditions.Add(exitCode);
        }

        /// <summary>
        /// The delegate runs at once. A null result means the check passed, and nothing is added.
        /// </summary>
        public void Add(Func<ExitCode?> check)
        {
            var exitCode = check();
            if(exitCode != null)
            {
                Add(exitCode.Value);
            }
        }

        /// <summary>
        /// Adds one code per missing precondition, so two unmapped preconditions yield two
        /// PreconditionsNotSatisfied entries.
        /// </summary>
        public void Add(ProtocolPreconditionStatus protocolStatus)
        {
            foreach (var missingPrecondition in protocolStatus.MissingPreconditions)
            {
                var exitCode = GetExitCode(missingPrecondition);
                Add(exitCode);
            }
        }

        /// <summary>
        /// Any status code without its own case falls back to PreconditionsNotSatisfied.
        /// </summary>
        private static ExitCode GetExitCode(PreconditionStatusCode precondition)
        {
            switch (precondition)
            {
                case PreconditionStatusCode.BatteryLevelTooLow:
                    return ExitCode.BatteryLevelTooLowForOtaUpdate;
                case PreconditionStatusCode.ChargingCaseBatteryLevelTooLow:
                    return ExitCode.ChargingCaseBatteryLevelTooLow;
                case PreconditionStatusCode.FirmwareUpdateNotSupported:
                    return ExitCode.FirmwareUpdateNotSupportedOnArmProcessor;
                case PreconditionStatusCode.HeadsetNotDocked:
                    return ExitCode.HeadsetNotDocked;
                default:
                    return ExitCode.PreconditionsNotSatisfied;
            }
        }

        /// <summary>
        /// The status receives this builder's own list, so codes added after Build also show up in
        /// it.
        /// </summary>
        public PreconditionStatus Build() => new PreconditionStatus(missingPreconditions);
    }
}
