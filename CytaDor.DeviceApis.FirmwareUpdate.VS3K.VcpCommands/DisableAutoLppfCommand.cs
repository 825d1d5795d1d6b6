/*
 * Sends a VCPSET that writes "00" to the leaf given by MibParameters.CreateAutoLppfEnableCommand
 * for one device. MAC, TPG, subsystem and leaf strings all come from that MibParameter rather than
 * the CommandBase defaults, and the raw result is returned unchecked.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Disables automatic logic protection feature to connect to locked device.
    /// </summary>
    public class DisableAutoLppfCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;

        public DisableAutoLppfCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        public override async Task<CommandResult> ExecuteAsync()
        {
            // The MibParameter is rebuilt from the stored MAC on each call, so nothing is kept
            // between runs.
            var mibParameter = MibParameters.CreateAutoLppfEnableCommand(_deviceMacAddress);
            return await Executor.ExecuteAsync(
                _portId, VCPSET,
                mibParameter.GetDeviceMacAddressString(),
                mibParameter.GetTPGString(),
                mibParameter.GetSubsystemIdString(),
                mibParameter.GetLeafAddressString(),
                "00").ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
