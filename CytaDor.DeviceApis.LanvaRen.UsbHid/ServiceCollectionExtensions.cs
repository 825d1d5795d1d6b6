using Microsoft.Extensions.DependencyInjection;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using System.Linq;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    /// <summary>
    /// Extension methods for registering HID services with the DI container.
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// Adds HID services and dependencies (factory, default packet data reader) to the service collection.
        /// </summary>
        /// <param name="services">The service collection.</param>
        /// <returns>The service collection.</returns>
        public static IServiceCollection AddJalteRia(
            this IServiceCollection services)
        {
            // Register the factory for creating protocol instances
            services.AddSingleton<IGnProtocolOverUsbHidFactory, GnProtocolOverUsbHidFactory>();

            // Register the default raw packet data reader if not already registered by application
            if (!services.Any(d => d.ServiceType == typeof(CytaDor.DeviceApis.LanvaRen.IPacketDataReader)))
            {
                // The check scans only registrations made before this call, so an application
                // reader must be added earlier to win; one added afterwards leaves two
                // registrations, and the container resolves the last one.
                services.AddSingleton<CytaDor.DeviceApis.LanvaRen.IPacketDataReader, CytaDor.DeviceApis.LanvaRen.RawPacketDataReader>();
            }

            // Returning the same collection lets calls be chained.
            return services;
        }
    }
}
