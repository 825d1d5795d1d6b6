/*
 * Registers a USB device scanning stack in a dependency injection container. Each public overload
 * forwards to the one taking a configuration and an options delegate. That overload runs the
 * delegate, adds the configuration instance and every supporting service as a singleton, then
 * registers IUsbDeviceScanner. AutoStart decides whether the scanner starts on its first
 * resolution or is left for the caller to start.
 */
using System;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Monitoring;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.UsbDeviceScanning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Read once during registration and never added to the container, so changing it after the
    /// call has no effect.
    /// </summary>
    public class DeviceScannerOptions
    {
        /// <summary>
        /// Defaults to false, so the scanner is not started unless the delegate sets this.
        /// </summary>
        public bool AutoStart { get; set; }
    }

    public static class ServiceCollectionExtensions
    {
        /// <summary>
        /// With no vendors given, scanning is limited to the FenlarioDevices configuration.
        /// </summary>
        public static IServiceCollection AddUsbDeviceScanner(
            this IServiceCollection services)
            => AddUsbDeviceScanner(services, DeviceScannerConfiguration.FenlarioDevices);

        /// <summary>
        /// A call with no vendor arguments binds to the parameterless overload above, not to this
        /// one; an explicit empty array still reaches here.
        /// </summary>
        public static IServiceCollection AddUsbDeviceScanner(
            this IServiceCollection services,
            params VendorId[] vendorIds)
            => AddUsbDeviceScanner(services, new DeviceScannerConfiguration(vendorIds));

        /// <summary>
        /// The delegate comes before the vendors because a params parameter must be last.
        /// </summary>
        public static IServiceCollection AddUsbDeviceScanner(
            this IServiceCollection services,
            Action<DeviceScannerOptions> configure,
            params VendorId[] vendorIds)
            => AddUsbDeviceScanner(services, new DeviceScannerConfiguration(vendorIds), configure);

        /// <summary>
        /// The empty delegate leaves AutoStart at its default of false.
        /// </summary>
        public static IServiceCollection AddUsbDeviceScanner(
            this IServiceCollection services,
            DeviceScannerConfiguration configuration)
            => AddUsbDeviceScanner(services, configuration, _ => { });

        public static IServiceCollection AddUsbDeviceScanner(
            this IServiceCollection services,
            DeviceScannerConfiguration configuration,
            Action<DeviceScannerOptions> configure)
        {
            var options = new DeviceScannerOptions();
            // Runs immediately, once, before any service is added.
            configure(options);

            services
                .AddSingleton(configuration)
                .AddSingleton<IUsbDeviceScannerFactory, UsbDeviceScannerFactory>()
                .AddSingleton<IDeviceUnplugTrackerService, DeviceUnplugTrackerService>()
                .AddSingleton<IUsbDeviceService, UsbDeviceService>()
                .AddSingleton<IUsbDeviceConnectionTracker, UsbDeviceConnectionTracker>()
                .AddSingleton<IDeviceValidator, DeviceValidator>()
                .AddSingleton<IUsbDeviceFactory, UsbDeviceFactory>()
                .AddSingleton<IUsbDeviceInfoService, UsbDeviceInfoService>()
                .AddSingleton<IDriverService, DriverService>()
                .AddSingleton<IUsbHidDeviceInfoService, UsbHidDeviceInfoService>()
                .AddSingleton<IUsbHidDeviceMonitor, UsbHidDeviceMonitor>()
                .AddSingleton<IDeviceInstanceSearcher, DeviceInstanceSearcher>()
                .AddSingleton<IDeviceContainerSearcher, DeviceContainerSearcher>()
                .AddSingleton<IDeviceWatcherFactory, DeviceWatcherFactory>();

            if (options.AutoStart)
            {
                // The concrete type is registered on its own so the factory below resolves the
                // same single instance.
                services
                     .AddSingleton<UsbDeviceScanner>()
                     .AddSingleton<IUsbDeviceScanner>(c =>
                     {
                         var scanner = c.GetRequiredService<UsbDeviceScanner>();
                         // The returned task is not awaited, so resolution returns without waiting
                         // for startup.
                         scanner.StartAsync();

                         return scanner;
                     });
            }
            else
            {
                // The scanner is built on first resolution but not started.
                services.AddSingleton<IUsbDeviceScanner, UsbDeviceScanner>();
            }

            return services;
        }
    }
}
