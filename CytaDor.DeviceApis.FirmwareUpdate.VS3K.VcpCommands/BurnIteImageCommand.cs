/*
 * Sends a BURN of an ITE image file for one device, with "ff" where BurnBankCommand puts its bank
 * number and a fixed /eprom-leaf-address value. It returns the tool's raw result without checking
 * it.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Burns ITE firmware image to device EPROM, excluding the last 64 bytes.
    /// </summary>
    public class BurnIteImageCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;
        private readonly string _iteFirmwarePath;

        public BurnIteImageCommand(
            CommandExecutor executor,
            string portId,
            MacAddress deviceMacAddress,
            string iteFirmwarePath)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
            _iteFirmwarePath = iteFirmwarePath;
        }

        public override async Task<CommandResult> ExecuteAsync()
        {
            // This sends the same arguments as BurnIteSignatureCommand except the last switch,
            // /image-exclude instead of /image-include, with the same range. The path is not
            // checked here, and a failed burn shows only in the returned exit code.
            return await Executor.ExecuteAsync(
                _portId, BURN, _deviceMacAddress.ToString(),
                DEFAULT_TPG, DEFAULT_SUB_SYSTEM,
                "ff",
                _iteFirmwarePath,
                "/eprom-leaf-address", "00050100",
                "/image-exclude", "0x40-0x10").ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
