/*
 * Registers the firmware update services with a dependency injection container, so one call makes
 * the factories, protocol resolver, USB access and Conexant-specific types available as shared
 * singletons.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Conexant;
using CytaDor.DeviceApis.FirmwareUpdate.DeviceAdapter;
using CytaDor.DeviceApis.FirmwareUpdate.FirmwareUpdaterUtilities;
using CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks;
using CytaDor.DeviceApis.LanvaRen.Extensions.Files;
using Microsoft.Extensions.DependencyInjection;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Extension methods for the firmware update extension of GN Protocol
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Registers the services the Firmware update extension of GN Protocol requires.
        /// </summary>
        public static IServiceCollection AddFirmwareUpdate(this IServiceCollection services)
        {
            // Each type gets one shared instance per built provider. The last four are registered
            // by concrete class, so consumers must request those classes themselves, not an
            // interface. Calling this twice adds duplicate registrations, and resolving a single
            // service then uses the last one. Returning the same collection lets callers chain
            // further registrations.
            return services
                .AddSingleton<IFwuDeviceFactory, FwuDeviceFactory>()
                .AddSingleton<IFirmwareUpdaterFactory, FirmwareUpdaterFactory>()
                .AddSingleton<IFirmwareUpdateProtocolResolver, FirmwareUpdateProtocolResolver>()
                .AddSingleton<IProtocolPreconditionCheckerFactory, ProtocolPreconditionCheckerFactory>()
                .AddSingleton<IFwuTaskFactory, FwuTaskFactory>()
                .AddSingleton<IGnpFileServiceFactory, GnpFileServiceFactory>()
                .AddSingleton<IUsbService, UsbService>()
                .AddSingleton<ConexantFirmwareUpdaterFactory>()
                .AddSingleton<ConexantFwUpdateApi>()
                .AddSingleton<DownloadHandlerFactory>()
                .AddSingleton<FileDataHandler>();
        }
    }
}
