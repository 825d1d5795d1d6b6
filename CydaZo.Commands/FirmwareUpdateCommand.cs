/*
 * Runs a firmware update. It first checks that the configured firmware file exists, then hands the
 * work to FirmwareUpdateService, and the service's exit code becomes the command's result.
 */
using System.IO;
using System.Threading.Tasks;
using CytaDor.CommandLineParser;
using CytaDor.CommandLineParser.ParameterAttributes;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CydaZo.FirmwareUpdate;

namespace CydaZo.Commands
{
    [CommandInfo("Firmware Update",
        Description =
        "At least one product ID and a firmware file must be specified.\r\n"+
        "A file called DeviceInfo.xml must be present in the folder or included as a command line argument.\r\n"
    )]
    public class FirmwareUpdateCommand : AsyncCommand<ExitCode, FwuConfiguration>
    {
        private readonly FirmwareUpdateService firmwareUpdateService;

        public FirmwareUpdateCommand(FirmwareUpdateService firmwareUpdateService)
        {
            this.firmwareUpdateService = firmwareUpdateService;
        }

        public override async Task<ExitCode> InvokeAsync(FwuConfiguration configuration, string[] args)
        {
            // A missing file throws instead of returning an exit code, so the service is never
            // called and whoever invokes the command handles the error.
            if (!File.Exists(configuration.FirmwareFile))
            {
                throw new CannotOpenFirmwareFileException(configuration.FirmwareFile);
            }

            // The configuration is used here only for the file check; the service gets no
            // arguments from this method.
            return await firmwareUpdateService.PerformUpgradeAsync();
        }
    }
}
