namespace CytaDor.DeviceApis.FirmwareUpdate.VS3K.VcpResults
{
    /// <summary>
    /// Result of executing a command through the VS3K Firmware Update CLI
    /// </summary>
    public class CommandResult
    {
        /// <summary>
        /// Gets or sets the exit code returned by the process
        /// </summary>
        public int ExitCode { get; set; }

        /// <summary>
        /// Gets or sets the standard output from the process
        /// </summary>
        public string StandardOutput { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the standard error output from the process
        /// </summary>
        public string StandardError { get; set; } = string.Empty;

        /// <summary>
        /// Gets whether the command executed successfully (exit code 0)
        /// </summary>
        public bool IsSuccess => ExitCode == 0;

        /// <summary>
        /// Initializes a new instance of the CommandResult class
        /// </summary>
        public CommandResult()
        {
        }

        /// <summary>
        /// Initializes a new instance of the CommandResult class
        /// </summary>
        /// <param name="exitCode">The exit code from the process</param>
        /// <param name="standardOutput">The standard output from the process</param>
        /// <param name="standardError">The standard error output from the process</param>
        public CommandResult(int exitCode, string standardOutput, string standardError)
        {
            // Arguments are stored as given, so passing null replaces the empty-string defaults.
            // IsSuccess depends only on the exit code; text on standard error alone does not mark
            // a failure.
            ExitCode = exitCode;
            StandardOutput = standardOutput;
            StandardError = standardError;
        }
    }
}
