/*
 * Sends a VCPSET that writes "01" to the leaf given by MibParameters.CreateIteAccessCommand for
 * one device. MAC, TPG, subsystem and leaf strings all come from that MibParameter, and the raw
 * result is returned without a success check.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Enables ITE access to device EPROM.
    /// </summary>
    public class EnableIteAccessCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;
        private readonly MacAddress _deviceMacAddress;

        public EnableIteAccessCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        public override async Task<CommandResult> ExecuteAsync()
        {
            // The MibParameter is rebuilt from the stored MAC on each call.
            var mibParameter = MibParameters.CreateIteAccessCommand(_deviceMacAddress);
            return await Executor.ExecuteAsync(
                _portId, VCPSET,
                mibParameter.GetDeviceMacAddressString(),
                mibParameter.GetTPGString(),
                mibParameter.GetSubsystemIdString(),
                mibParameter.GetLeafAddressString(),
                "01").ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
