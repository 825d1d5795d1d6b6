/*
 * Describes one device node by its setup class and instance id, gives access to its property set,
 * and moves through the device tree via children, an optional parent and a walk from itself up
 * through its ancestors.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceInstance
    {
        DeviceSetupClass DeviceSetupClass { get; }

        DeviceInstanceId InstanceId { get; }

        PropertySet GetPropertySet();

        IReadOnlyList<DeviceInstance> GetChildren();

        Option<DeviceInstance> GetParent();

        IEnumerable<DeviceInstance> GetSelfAndAncestors();
    }
}
