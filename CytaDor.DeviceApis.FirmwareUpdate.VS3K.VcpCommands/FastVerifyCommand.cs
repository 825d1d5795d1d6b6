/*
 * Runs FAST-VERIFY on one bank and turns the tool's output into a FastVerifyResult through
 * FastVerifyResult.Parse. A failed run does not throw. Instead it returns a result marked
 * unsuccessful, with a zeroed version, empty fingerprint and zero elapsed time, and an error
 * message holding the exit code and standard error.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Performs fast verification of a firmware bank.
    /// </summary>
    public class FastVerifyCommand : CommandBase<FastVerifyResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;
        private readonly byte _bankNumber;

        public FastVerifyCommand(
            CommandExecutor executor,
            string portId,
            MacAddress deviceMacAddress,
            byte bankNumber)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
            _bankNumber = bankNumber;
        }

        public override async Task<FastVerifyResult> ExecuteAsync()
        {
            // The MAC is converted with MacAddress's explicit string conversion. The bank uses
            // plain ToString, so bank 5 is sent as "5", not the "05" the erase and burn commands
            // send.
            var result = await Executor.ExecuteAsync(
                _portId, FAST_VERIFY, (string)_deviceMacAddress,
                DEFAULT_TPG, DEFAULT_SUB_SYSTEM,
                _bankNumber.ToString()).ConfigureAwait(false);

            if (!result.IsSuccess)
            {
                return new FastVerifyResult
                {
                    BankNumber = _bankNumber,
                    Version = new FirmwareVersion { ProductNumber = 0, Major = 0, Minor = 0, Patch = 0 },
                    DeviceFingerprint = string.Empty,
                    TimeElapsed = System.TimeSpan.Zero,
                    IsSuccess = false,
                    ErrorMessage = $"Fast Verify command failed. Exit code: {result.ExitCode}. Error: {result.StandardError}"
                };
            }

            return ParseOutput(result);
        }

        internal override FastVerifyResult ParseOutput(CommandResult result)
        {
            // The stored bank number is passed to the parser together with the output.
            return FastVerifyResult.Parse(result.StandardOutput, _bankNumber);
        }
    }
}
