namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpCommands
{
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults;

    /// <summary>
    /// Base class for VCP commands that execute VcpSdkCmd operations.
    /// </summary>
    /// <typeparam name="TResult">The type of result returned by the command.</typeparam>
    public abstract class CommandBase<TResult>
    {
        /// <summary>
        /// Command verbs and the "Value:" prefix are passed or matched exactly as the tool's text,
        /// so renaming them changes the protocol.
        /// </summary>
        protected const string VCPGET = "VCPGET";
        protected const string VCPSET = "VCPSET";
        protected const string ERASE = "ERASE";
        protected const string BURN = "BURN";
        protected const string VERIFY = "VERIFY";
        protected const string FAST_VERIFY = "FAST-VERIFY";
        protected const string VALUE = "Value:";

        protected readonly CommandExecutor Executor;

        /// <summary>
        /// Always "0000": zero formatted as four uppercase hex digits.
        /// </summary>
        protected static string DEFAULT_TPG => ((ushort)0).ToString("X4");

        protected static string DEFAULT_SUB_SYSTEM => ((ushort)0).ToString("X4");

        protected CommandBase(CommandExecutor executor)
        {
            Executor = executor;
        }

        /// <summary>
        /// Executes the command and returns the result.
        /// </summary>
        /// <returns>Task containing the command result.</returns>
        public abstract Task<TResult> ExecuteAsync();

        /// <summary>
        /// Parses the raw command output into a strongly-typed result.
        /// </summary>
        /// <param name="result">The command result.</param>
        /// <returns>The parsed result.</returns>
        internal abstract TResult ParseOutput(CommandResult result);
    }
}
