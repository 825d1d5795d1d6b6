/*
 * A node in a device hierarchy that holds one device and its child nodes. Children can be added as
 * devices or as whole nodes, searched by instance id, and another subtree can be merged in.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceNode
    {
        IReadOnlyList<IDeviceNode> Children { get; }

        DeviceInstance Device { get; }

        IDeviceNode AddChild(DeviceInstance device);

        IDeviceNode AddChild(IDeviceNode node);

        Option<IDeviceNode> Find(DeviceInstanceId instanceId);

        bool HasChild(DeviceInstanceId instanceId);

        void Merge(IDeviceNode root);
    }
}
