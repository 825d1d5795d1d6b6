/*
 * Builds a fresh dependency-injection container for every command run and resolves the requested
 * command from it. Create records the command type and asks ConfigureServices for the shared
 * device-discovery, matching, firmware-update and output services. It then registers the command
 * under its AsyncCommand<,> base type, sets up logging, and adds the parameters object along with
 * each configuration interface it implements. After building the provider, it hands the provider
 * to RegisterDisposable and resolves a LoggingCommandWrapper closed over the parameters' runtime
 * type. Logging writes through NLog only when the parameters ask for a log file; otherwise every
 * ILogger<T> is a NullLogger<T>.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using CytaDor.CommandLineParser;
using CytaDor.DeviceApis.Bluetooth;
using CytaDor.DeviceApis.Bluetooth.Classic;
using CytaDor.DeviceApis.Bluetooth.Classic.Discovery.Uwp;
using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp;
using CytaDor.DeviceApis.Bluetooth.Le;
using CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Bluetooth;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Reach;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.VS3K;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.Bluetooth.Classic;
using CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.PanaCast;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning;
using CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo;
using CydaZo.Configuration;
using CydaZo.Devices;
using CydaZo.Devices.Matching;
using CydaZo.FirmwareUpdate;
using CydaZo.FirmwareUpdate.PostUpdateActions;
using CydaZo.Helpers;
using CydaZo.Logging;
using CydaZo.Matching;
using CydaZo.Output;
using CydaZo.Preconditions;
using CydaZo.View.Preconditions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using NLog.Extensions.Logging;
using IDeviceInfoConfiguration = CytaDor.DeviceApis.FirmwareUpdate.Facade.FirmwareUpdateInfo.IDeviceInfoConfiguration;
using BluetoothVendorId = CytaDor.DeviceApis.Bluetooth.VendorId;
using UsbVendorId = CytaDor.DeviceApis.UsbDeviceInformation.VendorId;

namespace CydaZo.Commands {
    /// <summary>
    /// Command factory
    /// </summary>
    public class CommandFactory : CytaDor.CommandLineParser.CommandFactory<ExitCode> {
        /// <summary>
        /// Holds the type passed to the most recent Create call. It is assigned before any service
        /// setup, so it is set even when creation later throws.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "SonarQube security rule S3236 must be addressed")]
        public Type LastCommandType { get; private set; }

        /// <summary>
        /// Creates the command of the given type together with its services
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "SonarQube security rule S3236 must be addressed")]
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly")]
        public override AsyncCommand<ExitCode> Create(Type commandType, object parameters) {
            LastCommandType = commandType;
            // The collection depends on the parameters, because they decide which Bluetooth
            // Classic matching hub is registered.
            var services = ConfigureServices(parameters);

            // For a command deriving, directly or through further base classes, from a closed
            // AsyncCommand<ExitCode, P>, this yields that closed base type, whose second generic
            // argument is P.
            var serviceType = GetAsyncCommandType(commandType);
            // Registers the concrete command under its base type, so resolving
            // AsyncCommand<ExitCode, P> from this container yields a single command instance.
            services.AddSingleton(serviceType, commandType);
            ConfigureLogging(services, parameters);

            // The parameters to the command are accessible in the command class' constructor
            var parametersType = serviceType.GetGenericArguments()[1];
            // The instance is registered under the declared P rather than its runtime type, so
            // constructors that ask for P receive this object.
            services.AddSingleton(parametersType, parameters);

            // Each optional configuration interface is registered only when the parameters
            // implement it, so services can depend on that slice alone; otherwise the service type
            // stays unregistered.
            if (parameters is IDeviceInfoConfiguration deviceInfoConfiguration) {
                services.AddSingleton(deviceInfoConfiguration);
            }

            if (parameters is IDeviceMatchConfiguration deviceMatchConfiguration) {
                // Only the settings object is registered, under its own declared type, not the
                // match configuration that holds it.
                services.AddSingleton(deviceMatchConfiguration.DeviceIdentificationSettings);
            }

            if (parameters is IFirmwareConfiguration firmwareConfig) {
                services.AddSingleton(firmwareConfig);
            }

            // Registrations end here; anything added to services after this point would not be
            // visible to the provider.
            var serviceProvider = services.BuildServiceProvider();
            // Resolved before the command so a creation failure can be logged; without a log file
            // this is a NullLogger.
            var logger = serviceProvider.GetRequiredService<ILogger<CommandFactory>>();

            // Handed over before the command is resolved, so the provider is registered even when
            // resolution below throws.
            RegisterDisposable(serviceProvider);

            try {
                // Get a singleton instance of the command
                return (AsyncCommand<ExitCode>) serviceProvider.GetRequiredService(typeof(Logging.LoggingCommandWrapper<>).MakeGenericType(parameters.GetType()));
            } catch (Exception ex) {
                // The failure is logged with the command's short type name, then rethrown with
                // "throw;" so the caller sees the original exception and stack trace.
                var activeException = $"Could not create a {commandType.Name} to execute the request.";
                LogError(logger, ex, activeException);
                throw;
            }
        }

        /// <summary>
        /// Thin wrapper that passes the exception and message to the given logger at error level.
        /// </summary>
        private static void LogError(ILogger logger, Exception ex, string message) {
            logger.LogError(ex, message);
        }

        /// <summary>
        /// Climbs BaseType recursively until it reaches a generic type whose definition is
        /// AsyncCommand&lt;,&gt;, and returns that closed type. A type with no such base reaches
        /// null and fails on the IsGenericType access.
        /// </summary>
        private Type GetAsyncCommandType(Type commandType) {
            if (commandType.IsGenericType && commandType.GetGenericTypeDefinition() == typeof(AsyncCommand<,>)) {
                return commandType;
            }

            return GetAsyncCommandType(commandType.BaseType);
        }

        /// <summary>
        /// Each call creates its own AppSettings and ServiceCollection, so no registrations or
        /// singletons carry over between Create calls.
        /// </summary>
        private static ServiceCollection ConfigureServices(object parameters) {
            AppSettings appSettings = new AppSettings();

            var services = new ServiceCollection();

            // Bluetooth discovery is limited to the CytaDor vendor ID. USB scanning is filtered
            // separately through the vendor IDs passed to the scanner.
            var vendorFilter = DeviceFilter.AllowVendorIds(
                BluetoothVendorId.CytaDor
            );

            // AutoStart is set so the scanner starts on its own, and it is restricted to the two
            // listed USB vendor IDs.
            services.AddUsbDeviceScanner(o => o.AutoStart = true, 
                UsbVendorId.Fenlario, UsbVendorId.AltiaSystems);

            services.AddFirmwareUpdate();

            services.AddJalteRia();

            // The Bluetooth vendor filter built above is shared as a single IDeviceFilter
            // instance.
            services.AddSingleton<IDeviceFilter>(vendorFilter);

            services.AddSingleton<IBluetoothLeDeviceHub, BluetoothLeDeviceHub>();
            services.AddSingleton<IBluetoothLeDeviceFactory, BluetoothLeDeviceFactory>();
            services.AddSingleton<IGnProtocolOverBluetoothLeFactory, GnProtocolOverBluetoothLeFactory>();

            services.AddSingleton<IBluetoothDeviceHub, BluetoothClassicDeviceHub>();
            services.AddSingleton<IBluetoothClassicDeviceFactory, BluetoothClassicDeviceFactory>();

            services.AddSingleton<IGnProtocolOverBluetoothFactory, GnProtocolOverBluetoothFactory>();

            services.AddSingleton<IBluetoothRadioListener, BluetoothRadioListener>();

            services.AddSingleton<IUsbFwuDeviceFactory, UsbFwuDeviceFactory>();
            services.AddSingleton<UsbMatchingDeviceHub>();
            services.AddSingleton<BluetoothLeMatchingDeviceHub>();
            services.AddSingleton<ChildMatchingDeviceHub>();
            services.AddSingleton<PanaCastMatchingDeviceHub>();
            // CompositeMatchingDeviceHub is the one IMatchingDeviceHub; the hubs above are
            // registered as concrete types.
            services.AddSingleton<IMatchingDeviceHub, CompositeMatchingDeviceHub>();

            // When the container yields no FwuConfiguration, GetService returns null and the
            // default constraints configuration is used instead.
            services.AddSingleton<IFirmwareConstraintsConfiguration>(c => c.GetService<FwuConfiguration>() ??
                                                                          (IFirmwareConstraintsConfiguration)
                                                                          new DefaultConstraintsConfiguration());

            services.AddSingleton<IPostUpdateActionFactory, PostUpdateActionFactory>();
            services.AddSingleton<DeviceRebootAwaiter, FwuDeviceRebootAwaiter>();
            services.AddSingleton<IDeviceAwaiter, DeviceAwaiter>();
            services.AddSingleton<ICsrSerialNumberModifier, CsrSerialNumberModifier>();
            services.AddSingleton<TabularPreconditionFormatter>();
            services.AddSingleton<JsonPreconditionFormatter>();
            services.AddSingleton<IPreconditionFormatterFactory, PreconditionFormatterFactory>();
            services.AddSingleton<IPreconditionChecker, PreconditionChecker>();
            services.AddSingleton<ICommandLineQueryDeviceMatcher, CommandLineQueryDeviceMatcher>();
            services.AddSingleton<IDeviceQueryProvider, CommandLineDeviceQueryProvider>();
            services.AddSingleton<IFirmwareUpdaterFactoryWrapper, FirmwareUpdaterFactoryWrapper>();
            services.AddSingleton<IProgressMonitor>(ConsoleProgressMonitor.Instance);
            services.AddSingleton<IJsonFirmwareUpdateInfoConverter, JsonFirmwareUpdateInfoConverter>();
            services.AddSingleton<IDeviceInfoStore, AppDataDeviceInfoStore>();
            services.AddSingleton<IDeviceInfoParser, DeviceInfoParser>();

            // IFirmwareUpdateInfoSettings
            services.AddSingleton<IFirmwareUpdateInfoSettings>(appSettings);

            services.AddSingleton(appSettings);

            // The repository comes from the loader's default data on first resolution; the loader
            // is registered on the next line, which works because the factory runs only at
            // resolution time.
            services.AddSingleton<IDeviceFwuInfoRepository>((c) =>
                c.GetRequiredService<IDeviceFwuInfoLoader>().LoadDefaultDeviceFwuInfo());
            services.AddSingleton<IDeviceFwuInfoLoader, DeviceFwuInfoLoader>();

            // These factories delay resolution until invoked; because the targets are singletons,
            // every call returns the same instance.
            services.AddSingleton<Func<IFirmwareUpdaterProcess>>(c => () => c.GetRequiredService<IFirmwareUpdaterProcess>());
            services.AddSingleton<Func<IReachFirmwareUpdater>>(c => () => c.GetRequiredService<IReachFirmwareUpdater>());
            services.AddSingleton<Func<IPanaCastFirmwareUpdater>>(c => () => c.GetRequiredService<IPanaCastFirmwareUpdater>());
            // A non-generic ILogger request resolves to the logger with FwuManager's category.
            services.AddSingleton<ILogger>(c => c.GetRequiredService<ILogger<FwuManager>>());
            services.AddSingleton<IFirmwareUpdaterProcess, FwuManager>();

            services.AddSingleton<IDeviceFactory, DeviceFactory>();

            services.AddSingleton<IEnvironmentInfo, EnvironmentInfo>();
            services.AddSingleton<IFirmwareConstraintsService, FirmwareConstraintsService>();
            services.AddSingleton<IDeviceMatcher, DeviceMatcher>();
            services.AddSingleton<IMatchingDeviceRepository, MatchingDeviceRepository>();
            services.AddSingleton<IHubService, HubService>();
            services.AddSingleton<IReachFirmwareUpdater, ReachFirmwareUpdater>();
            services.AddSingleton<IReachFwUpdater, ReachFwUpdater>();
            services.AddSingleton<IPanaCastFirmwareUpdater, PanaCastFirmwareUpdater>();
            services.AddSingleton<FirmwareUpdateService>();
            // The open generic registration is what lets Create resolve LoggingCommandWrapper<>
            // closed over any parameters type.
            services.AddSingleton(typeof(LoggingCommandWrapper<>));
            services.AddSingleton<IFirmwareBuildVectorValidator, FirmwareBuildVectorValidator>();
            services.AddSingleton<IBuildVectorValidator, BuildVectorValidator>();

            services.AddSingleton<JsonDeviceInfoFormatter>();
            services.AddSingleton<TabularDeviceInfoFormatter>();
            services.AddSingleton<IDeviceInfoFormatterFactory, DeviceInfoFormatterFactory>();
            services.AddSingleton<IVS3KFirmwareUpdateManager, VS3KFirmwareUpdateManager>();
            services.AddSingleton<IVS3KDeviceScanner, VS3KDeviceScanner>();
            services.AddSingleton<IPanaCastApiFactory, PanaCastApiFactory>();

            // commands
            services.AddSingleton<DeviceInfoCommand>();
            services.AddSingleton<ListDevicesCommand>();
            services.AddSingleton<ListAttachedDevicesCommand>();
            services.AddSingleton<FirmwareVersionCommand>();
            services.AddSingleton<FirmwareStatusCheckCommand>();
            services.AddSingleton<FirmwareUpdateCommand>();
            services.AddSingleton<MatchDevicesCommand>();

            // The real Classic hub is used only when the parameters carry discovery configuration
            // with Bluetooth Classic enabled; every other case gets the inactive hub.
            if (parameters is IDeviceDiscoveryConfiguration discoveryConfig && discoveryConfig.DeviceDiscovery.EnableBluetoothClassic) {
                services.AddSingleton<IBluetoothClassicMatchingDeviceHub, BluetoothClassicMatchingDeviceHub>();
            } else {
                services.AddSingleton<IBluetoothClassicMatchingDeviceHub, InactiveBluetoothClassicMatchingDeviceHub>();
            }

            return services;
        }

        private static void ConfigureLogging(ServiceCollection services, object parameters) {
            // A log file is configured only when the parameters implement ILogConfiguration and
            // CreateLogFile is true; otherwise ILogger<T> resolves to the open generic
            // NullLogger<T>, so the logger request in Create still succeeds.
            if (parameters is ILogConfiguration logConfig && logConfig.LogSettings.CreateLogFile) {
                ConfigureLogging(services, logConfig.LogSettings);
            } else {
                services.AddSingleton(typeof(ILogger<>), typeof(NullLogger<>));
            }
        }

        private static void ConfigureLogging(ServiceCollection services, LogSettings logSettings) {
            // AddLogging runs its builder callback immediately, so errors from building the NLog
            // configuration surface in this try. They are replaced by LogFileCreationException
            // without attaching the original exception. The minimum level is Debug.
            try {
                services.AddLogging(c => {
                    c.AddNLog(NLogSetup.CreateLoggingConfiguration(logSettings)).SetMinimumLevel(LogLevel.Debug);
                });
            } catch (Exception) {
                throw new LogFileCreationException();
            }
        }
    }
}
