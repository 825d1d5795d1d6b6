using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Sends a VCP SET that resets one device and returns the raw result without parsing.
    /// </summary>
    public class ResetDeviceCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResetDeviceCommand"/> class for a specific device.
        /// </summary>
        public ResetDeviceCommand(CommandExecutor executor, string portId, MacAddress deviceMacAddress)
            : base(executor)
        {
            _portId = portId;
            _deviceMacAddress = deviceMacAddress;
        }

        /// <summary>
        /// Executes the VCP SET operation that resets the device and returns the raw result.
        /// </summary>
        public override async Task<CommandResult> ExecuteAsync()
        {
            var mibParam = MibParameters.CreateResetCommand(_deviceMacAddress);

            var args = new string[]
            {
                _portId,
                VCPSET,
                mibParam.GetDeviceMacAddressString(),
                mibParam.GetTPGString(),
                mibParam.GetSubsystemIdString(),
                mibParam.GetLeafAddressString(),
                "01" // Data to be written: 01
            };

            // Failures are not thrown here; callers must check IsSuccess, as the reset phase does.
            var commandResult = await Executor.ExecuteAsync(args).ConfigureAwait(false);

            return commandResult;
        }
        internal override CommandResult ParseOutput(CommandResult result)
        {
            return result;
        }

    }
}
