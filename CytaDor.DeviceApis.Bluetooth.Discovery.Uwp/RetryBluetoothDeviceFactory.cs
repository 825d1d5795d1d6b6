using CytaDor.DeviceApis.Bluetooth.Discovery.Uwp.Queries;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Discovery.Uwp
{
    /// <summary>
    /// Decorates another factory, retrying creation while the endpoint's properties are still
    /// incomplete; the first attempt is never delayed.
    /// </summary>
    internal class RetryBluetoothDeviceFactory<TDevice, TId> : IBluetoothDeviceFactory<TDevice, TId> where TDevice : BluetoothDevice<TId> where TId : IDeviceId
    {
        /// <summary>
        /// Counts retries after the first attempt, so at most 11 calls to the inner factory and
        /// about 2 seconds of waiting (10 × 200 ms).
        /// </summary>
        private const int MaxRetries = 10;
        private static readonly TimeSpan RetryInterval = TimeSpan.FromMilliseconds(200);

        private readonly AepProtocol aepProtocol;
        private readonly IBluetoothDeviceFactory<TDevice, TId> innerFactory;
        private readonly ILogger logger;

        public RetryBluetoothDeviceFactory(AepProtocol aepProtocol,
                                           IBluetoothDeviceFactory<TDevice, TId> innerFactory,
                                           ILogger logger)
        {
            this.aepProtocol = aepProtocol;
            this.innerFactory = innerFactory;
            this.logger = logger;
        }

        public async Task<Option<TDevice>> CreateAsync(DeviceInformation deviceInformation)
        {
            var deviceId = deviceInformation.Id;
            var device = await innerFactory.CreateAsync(deviceInformation);
            // A DeviceInformation is sometimes returned before all of its information is
            // available on the AEP. It can take a few hundred milliseconds
            // for devices to fully propagate their information on the AEP.
            // Let's retry for a maximum of `MaxRetries` times.
            var attempts = 0;
            // An empty Option is the only signal to retry; if every attempt stays empty, the empty
            // result is returned rather than an error.
            while (!device.Any() && attempts < MaxRetries)
            {
                // One warning is logged per retry, so a device that never completes produces ten
                // warnings.
                logger.LogWarning("The {AepProtocol} device {DeviceName} does not have all required information yet. Waiting a bit and trying again.",
                                  aepProtocol.Name, deviceInformation.Name);
                await Task.Delay(RetryInterval);
                // Get a device information again to get the updated information from the AEP service.
                deviceInformation = await DeviceInformation.CreateFromIdAsync(
                                        deviceId,
                                        DevicePropertyName.CreationProperties,
                                        DeviceInformationKind.AssociationEndpoint);
                // The DeviceInformation passed in is replaced, so later attempts see the freshly
                // fetched properties, not the caller's.
                device = await innerFactory.CreateAsync(deviceInformation);
                attempts++;
            }

            return device;
        }
    }
}
