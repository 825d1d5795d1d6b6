// Stand-in for Windows.Devices.Enumeration.DeviceInformation and DeviceInformationKind (Windows
// Runtime): the simulator's Bluetooth headsets as Windows device objects.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Simulation;

namespace Windows.Devices.Enumeration
{
    public enum DeviceInformationKind
    {
        Unknown = 0,
        DeviceInterface = 1,
        DeviceContainer = 2,
        Device = 3,
        DeviceInterfaceClass = 4,
        AssociationEndpoint = 5,
        AssociationEndpointContainer = 6,
        AssociationEndpointService = 7,
        DevicePanel = 8,
    }

    public sealed class DeviceInformation
    {
        private DeviceInformation(string id, string name, DeviceInformationKind kind, IReadOnlyDictionary<string, object> properties)
        {
            Id = id;
            Name = name;
            Kind = kind;
            Properties = properties;
        }

        public string Id { get; }

        public string Name { get; }

        public DeviceInformationKind Kind { get; }

        /// <summary>
        /// The requested properties, each with null where the object has no value for it.
        /// </summary>
        public IReadOnlyDictionary<string, object> Properties { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter, IEnumerable<string> additionalProperties, DeviceInformationKind kind) =>
            new DeviceWatcher(AqsFilter.Parse(aqsFilter), additionalProperties?.ToArray() ?? Array.Empty<string>(), kind);

        /// <summary>
        /// Fails when no object of the kind has the id, as Windows does ("Element not found").
        /// </summary>
        public static IAsyncOperation<DeviceInformation> CreateFromIdAsync(string deviceId, IEnumerable<string> additionalProperties, DeviceInformationKind kind)
        {
            var properties = additionalProperties?.ToArray() ?? Array.Empty<string>();
            return AsyncOperation<DeviceInformation>.Run(() =>
            {
                var found = FindObjects(kind)
                    .FirstOrDefault(o => string.Equals(o.Id, deviceId, StringComparison.OrdinalIgnoreCase));
                if (found == null)
                {
                    throw new ArgumentException($"Element not found: {deviceId}", nameof(deviceId));
                }

                return From(found, properties);
            });
        }

        /// <summary>
        /// The objects come only from the simulator's headsets, not from devices known to the
        /// system.
        /// </summary>
        internal static IEnumerable<DeviceObject> FindObjects(DeviceInformationKind kind) =>
            SimulatedBluetoothDevice.All().SelectMany(d => d.DeviceObjects()).Where(o => o.Kind == kind);

        internal static DeviceInformation From(DeviceObject deviceObject, IEnumerable<string> requestedProperties) =>
            new DeviceInformation(
                deviceObject.Id,
                deviceObject.Name,
                deviceObject.Kind,
                requestedProperties.Distinct().ToDictionary(
                    name => name,
                    name => deviceObject.Properties.TryGetValue(name, out var value) ? value : null));
    }
}
