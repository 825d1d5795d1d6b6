/*
 * Sends an ERASE for one device, with "ff" in the bank position and the same /eprom-leaf-address
 * value the ITE burn commands pass. It returns the raw result.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Erases a range of device EPROM.
    /// </summary>
    public class EraseIteEpromCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;

        public EraseIteEpromCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        public override async Task<CommandResult> ExecuteAsync()
        {
            // No range switch is passed here, and the result is returned even when the erase
            // fails.
            return await Executor.ExecuteAsync(
                _portId, ERASE, _deviceMacAddress.ToString(),
                DEFAULT_TPG, DEFAULT_SUB_SYSTEM,
                "ff",
                "/eprom-leaf-address", "00050100").ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
