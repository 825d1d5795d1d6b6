using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Verifies an image against a bank on the device using the vcp verify command.
    /// Returns the command result with the verification status.
    /// </summary>
    public class VerifyBankCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        private readonly byte _bankNumber;

        private readonly string _imagePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyBankCommand"/> class.
        /// </summary>
        /// <param name="executor">The command executor to use for running commands.</param>
        /// <param name="portId">The port identifier (e.g., "101").</param>
        /// <param name="deviceMacAddress">The device MAC address.</param>
        /// <param name="bankNumber">The bank number to verify against.</param>
        /// <param name="imagePath">The path to the image file to verify.</param>
        public VerifyBankCommand(
            CommandExecutor executor,
            string portId,
            MacAddress deviceMacAddress,
            byte bankNumber,
            string imagePath)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
            _bankNumber = bankNumber;
            _imagePath = imagePath;
        }

        /// <summary>
        /// Executes the verify bank command.
        /// </summary>
        public override async Task<CommandResult> ExecuteAsync()
        {
            // The verify argument order is port, operation, MAC, TPG, subsystem, bank, then image
            // path.
            var args = new string[]
            {
                _portId,
                VERIFY,
                _deviceMacAddress.ToString(),
                DEFAULT_TPG,
                DEFAULT_SUB_SYSTEM,
                _bankNumber.ToString("D2"),
                _imagePath
            };

            // The result is returned even on failure; callers read the exit code and output
            // themselves.
            var commandResult = await Executor.ExecuteAsync(args).ConfigureAwait(false);
            
            return commandResult;
        }

        /// <summary>
        /// Parses the command output to extract verification status.
        /// </summary>
        internal override CommandResult ParseOutput(CommandResult result)
        {
            return result;
        }
    }
}
