/*
 * Runs the firmware-update precondition check from parsed command-line settings and prints the
 * result. InvokeAsync converts the protocol sentinel into a null protocol. It passes that
 * protocol, the firmware file and the converted firmware configuration to the injected checker.
 * The returned status then goes to PrintPreconditionStatus, which wraps it in a view and writes it
 * to the console through a formatter chosen for the requested output format.
 */
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.FirmwareUpdate;
using CydaZo.Configuration;
using CydaZo.Output;
using CydaZo.Preconditions;
using CydaZo.View.Preconditions;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;

namespace CydaZo.Commands
{
    [CommandInfo("Check if preconditions for performing a firmware update are satisfied.")]
    public class CheckPreconditionsCommand : AsyncCommand<ExitCode, CheckPreconditionsSettings>
    {
        private readonly IPreconditionChecker preconditionChecker;
        private readonly IPreconditionFormatterFactory formatterFactory;

        public CheckPreconditionsCommand(
            ILogger logger,
            IPreconditionChecker preconditionChecker,
            IPreconditionFormatterFactory formatterFactory)
        {
            this.preconditionChecker = preconditionChecker;
            this.formatterFactory = formatterFactory;
        }

        public override async Task<ExitCode> InvokeAsync(CheckPreconditionsSettings settings)
        {
            // The settings default Protocol to the -1 sentinel, so an omitted protocol option
            // reaches the checker as null rather than as that cast value.
            var protocol = (settings.Protocol == CheckPreconditionsSettings.NoProtocolSpecified)
                ? (FirmwareUpdateProtocolId?)null
                : settings.Protocol;

            var status = await preconditionChecker.CheckFirmwareUpdatePreconditionsAsync(
                protocol,
                settings.FirmwareFile,
                settings.FirmwareConfiguration.ToBuildVectorConfiguration());

            PrintPreconditionStatus(status, settings.OutputFormat);

            // The precondition outcome reaches the user only through the printed output; this
            // return value does not depend on the status.
            return ExitCode.Success;
        }

        private void PrintPreconditionStatus(PreconditionStatus status, OutputFormat outputFormat)
        {
            // The output format decides which formatter is used. The formatter receives a
            // PreconditionStatusView built from the status, not the raw status.
            IPreconditionFormatter formatter = formatterFactory.GetFormatter(outputFormat);
            var statusView = new PreconditionStatusView(status);
            Console.WriteLine(formatter.Format(statusView));
        }
    }
}
