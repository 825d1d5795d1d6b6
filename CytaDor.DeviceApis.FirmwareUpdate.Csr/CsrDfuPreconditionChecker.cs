using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Csr
{
    /// <summary>
    /// Checks preconditions for the CSR DFU firmware update
    /// </summary>
    public class CsrDfuPreconditionChecker : IProtocolPreconditionChecker
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="device">the device</param>
        public CsrDfuPreconditionChecker(IDevice device)
        {
        }

        /// <summary>
        /// Check preconditions for starting a firmware update
        /// </summary>
        /// <returns>preconditions status</returns>
        public Task<ProtocolPreconditionStatus> CheckFirmwareUpdatePreconditionsAsync()
        {
            // Only an ARM processor is checked; every other architecture, including a missing
            // variable, produces a status with no codes added.
            var builder = new PreconditionStatusBuilder();

            if (IsArmProcessor())
            {
                builder.Add(PreconditionStatusCode.ArmProcessorNotSupported);
            }

            return Task.FromResult(builder.Build());
        }

        /// <summary>
        /// The machine-level variable is read, so a process running emulated on ARM still sees the
        /// real architecture. The match is a prefix test, so "ARM64" also counts.
        /// </summary>
        private bool IsArmProcessor() =>
            Environment.GetEnvironmentVariable(@"PROCESSOR_ARCHITECTURE", EnvironmentVariableTarget.Machine) is string processorArchitecture &&
            !string.IsNullOrEmpty(processorArchitecture) &&
            processorArchitecture.ToLower().StartsWith(@"arm");
    }
}
