using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// A tree of device instances under one root; it holds only the nodes that were added or
    /// expanded, not the whole configuration manager tree.
    /// </summary>
    public class DeviceTree : IDeviceTree
    {
        public DeviceTree(DeviceInstance root)
        {
            Root = new DeviceNode(root ?? throw new ArgumentNullException(nameof(root)));
        }

        public IDeviceNode Root { get; }

        public Option<IDeviceNode> Find(DeviceInstanceId instanceId) => Root.Find(instanceId);

        /// <summary>
        /// Adds the descendants of the root that match the predicate; a child that does not match is
        /// left out together with everything below it.
        /// </summary>
        public void ExpandDescendants(Func<DeviceInstance, bool> predicate)
        {
            Expand(Root, predicate);
        }

        private static void Expand(IDeviceNode node, Func<DeviceInstance, bool> predicate)
        {
            foreach (DeviceInstance child in node.Device.GetChildren())
            {
                if (!predicate(child))
                {
                    continue;
                }

                Expand(node.HasChild(child.InstanceId)
                           ? node.Find(child.InstanceId).SomeOrThrow(() => new InvalidOperationException())
                           : node.AddChild(child),
                       predicate);
            }
        }
    }
}
