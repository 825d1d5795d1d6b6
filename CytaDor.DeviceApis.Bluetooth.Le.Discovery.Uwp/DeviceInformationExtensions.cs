using System;
using Windows.Devices.Enumeration;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    internal static class DeviceInformationExtensions
    {
        private const string ContainerIdProperty = "System.Devices.ContainerId";

        /// <summary>
        /// True when the device belongs to a real container: the property is present and neither
        /// empty nor the invalid container id.
        /// </summary>
        public static bool HasContainer(this DeviceInformation deviceInformation) =>
            deviceInformation.Properties.TryGetValue(ContainerIdProperty, out var value) &&
            value is Guid containerId &&
            containerId != Guid.Empty &&
            containerId != ContainerId.Invalid;
    }
}
