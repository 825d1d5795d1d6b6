/*
 * Sends an ERASE for one bank of one device through the shared executor. The exit code and output
 * come back unparsed, leaving the success check to the caller.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Erases a specified firmware bank.
    /// </summary>
    public class EraseBankCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;
        private readonly byte _bankNumber;

        public EraseBankCommand(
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

        public override async Task<CommandResult> ExecuteAsync()
        {
            // TPG and subsystem are both "0000". The bank is written as at least two decimal
            // digits, so bank 3 becomes "03" and bank 10 stays "10".
            return await Executor.ExecuteAsync(
                _portId, ERASE, _deviceMacAddress.ToString(),
                DEFAULT_TPG, DEFAULT_SUB_SYSTEM,
                _bankNumber.ToString("D2")).ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
