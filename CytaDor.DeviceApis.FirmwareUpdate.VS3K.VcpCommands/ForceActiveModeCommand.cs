/*
 * Sends a VCPSET of "02" to the leaf from MibParameters.CreateRequestModeCommand, addressed only
 * by port and leaf address with no MAC, TPG or subsystem. It returns the raw result.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Forces device into active mode (bypasses Puppet mode).
    /// </summary>
    public class ForceActiveModeCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;

        public ForceActiveModeCommand(CommandExecutor executor, string portId)
            : base(executor)
        {
            _portId = portId;
        }

        public override async Task<CommandResult> ExecuteAsync()
        {
            // The factory takes no device argument, so this write is not tied to any MAC address.
            var mibParameter = MibParameters.CreateRequestModeCommand();
            return await Executor.ExecuteAsync(
                _portId, VCPSET,
                mibParameter.GetLeafAddressString(),
                "02").ConfigureAwait(false);
        }

        internal override CommandResult ParseOutput(CommandResult result) => result;
    }
}
