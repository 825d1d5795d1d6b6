/*
 * Builds ConexantFirmwareUpdater instances, whose constructors are internal, and passes each one
 * the same logger, download handler factory and file data handler. The overload picked by the
 * argument's static type decides the mode: an IDevice gives a normal-mode updater, and an
 * IRecoverableDevice gives a recovery one that uses the update-mode ids and no serial number.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Conexant
{
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Creates Conexant firmware updaters; registered as a singleton with the handlers it passes on.
    /// </summary>
    public class ConexantFirmwareUpdaterFactory
    {
        private readonly ILogger logger;
        private readonly DownloadHandlerFactory downloadHandlerFactory;
        private readonly FileDataHandler fileDataHandler;

        public ConexantFirmwareUpdaterFactory(ILogger<IFirmwareUpdater> logger, DownloadHandlerFactory downloadHandlerFactory, FileDataHandler fileDataHandler)
        {
            this.logger = logger;
            this.downloadHandlerFactory = downloadHandlerFactory;
            this.fileDataHandler = fileDataHandler;
        }

        public IFirmwareUpdater Create(IDevice device, string firmwareFile)
        {
            return new ConexantFirmwareUpdater(logger, downloadHandlerFactory, fileDataHandler, device, firmwareFile);
        }

        public IFirmwareUpdater Create(IRecoverableDevice device, string firmwareFile)
        {
            return new ConexantFirmwareUpdater(logger, downloadHandlerFactory, fileDataHandler, device, firmwareFile);
        }
    }
}
