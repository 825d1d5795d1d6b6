/*
 * Wraps another async command with diagnostic logging. Before the call it logs the command type,
 * the joined arguments, the tool version, the OS, the architecture and the framework; after the
 * call it logs the exit code as a number and a name. An exception from the inner command is mapped
 * to its exit code only so that it can be logged as an error, and is then rethrown unchanged.
 */
using System;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CydaZo.Helpers;
using Microsoft.Extensions.Logging;

namespace CydaZo.Logging
{
    public class LoggingCommandWrapper<TSettings> : AsyncCommand<ExitCode, TSettings>
        where TSettings : class, new()
    {
        private readonly ILogger logger;
        private readonly AsyncCommand<ExitCode, TSettings> command;
        private readonly IEnvironmentInfo environmentInfo;

        public LoggingCommandWrapper(ILogger logger, AsyncCommand<ExitCode, TSettings> command, IEnvironmentInfo environmentInfo)
        {
            this.logger = logger;
            this.command = command;
            this.environmentInfo = environmentInfo;
        }

        public override async Task<ExitCode> InvokeAsync(TSettings parameters, string[] args)
        {
            // The diagnostic logging runs inside the try, so a failure there also goes through the
            // error path.
            try
            {
                LogDebug($"Invoking command {command.GetType().Name}");
                // Arguments are joined with single spaces, so an argument that contains a space
                // cannot be told apart in the log.
                var commandLineArguments = string.Join(" ", args);
                LogDebug($"Command line arguments: {commandLineArguments}");
                LogDebug($"Version: {FirmwareUpdaterInfo.Version}");
                LogDebug($"OS: {environmentInfo.OsDescription}");
                LogDebug($"Processor Architecture: {environmentInfo.ProcessorArchitecture}");
                LogDebug($"Framework: {environmentInfo.FrameworkDescription}");
                var exitCode = await command.InvokeAsync(parameters, args);
                LogDebug($"Exit code: {(int)exitCode} ({exitCode})");
                return exitCode;
            }
            catch (Exception ex)
            {
                var exitCode = ExitCodeExceptionMapping.GetExitCode(ex);
                LogError(ex, $"Update failed with exit code: {(int)exitCode} ({exitCode})");
                // A bare throw keeps the original exception and its stack trace for the caller.
                throw;
            }
        }

        private void LogDebug(string message)
        {
            logger.LogDebug(message);
        }

        private void LogError(Exception ex, string message)
        {
            logger.LogError(ex, message);
        }
    }
}
