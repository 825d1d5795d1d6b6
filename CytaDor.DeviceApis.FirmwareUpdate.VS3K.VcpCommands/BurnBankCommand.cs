/*
 * Builds the BURN command line for one bank of one device and sends it through the shared
 * CommandExecutor. It returns the tool's exit code and output untouched, so callers must check
 * success themselves.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Burns firmware to a specified bank.
    /// </summary>
    public class BurnBankCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;
        private readonly byte _bankNumber;
        private readonly string _imagePath;

        public BurnBankCommand(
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

        public override async Task<CommandResult> ExecuteAsync()
        {
            // The argument order is fixed: port, verb, MAC text, then TPG and subsystem (both
            // "0000" from CommandBase). The bank follows as at least two decimal digits, so bank 5
            // is sent as "05" and bank 12 as "12". The image path comes last and is quoted by the
            // executor if it holds spaces.
            return await Executor.ExecuteAsync(
                _portId, BURN, _deviceMacAddress.ToString(),
                DEFAULT_TPG, DEFAULT_SUB_SYSTEM,
                _bankNumber.ToString("D2"), _imagePath).ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
