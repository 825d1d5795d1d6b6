using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    /// <summary>
    /// Verifies the ITE image against the device ITE region using the vcp verify command.
    /// </summary>
    public class VerifyIteImageCommand : CommandBase<CommandResult>
    {
        private readonly string _portId;

        private readonly MacAddress _deviceMacAddress;

        private readonly string _iteFirmwarePath;

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyIteImageCommand"/> class.
        /// </summary>
        /// <param name="executor">The command executor to use for running commands.</param>
        /// <param name="portId">The port identifier (e.g., "101").</param>
        /// <param name="deviceMacAddress">The device MAC address.</param>
        /// <param name="iteFirmwarePath">The path to the ITE .itn image file.</param>
        public VerifyIteImageCommand(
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

        /// <summary>
        /// Executes the ITE image verification command.
        /// </summary>
        public override async Task<CommandResult> ExecuteAsync()
        {
            // The ITE verify uses "ff" in the bank position and passes an explicit leaf address
            // and an exclusion range for the image.
            var args = new string[]
            {
                _portId,
                VERIFY,
                _deviceMacAddress.ToString(),
                DEFAULT_TPG,
                DEFAULT_SUB_SYSTEM,
                "ff",
                _iteFirmwarePath,
                "/eprom-leaf-address",
                "00050100",
                "/image-exclude",
                "0x40-0x10"
            };

            // No success check is made; the caller interprets the result.
            return await Executor.ExecuteAsync(args).ConfigureAwait(false);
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
