using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// One device instance in a <see cref="DeviceTree" /> with the child nodes added to it.
    /// </summary>
    public class DeviceNode : IDeviceNode
    {
        private readonly List<IDeviceNode> children = new List<IDeviceNode>();

        public DeviceNode(DeviceInstance device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
        }

        public IReadOnlyList<IDeviceNode> Children => children.AsReadOnly();

        public DeviceInstance Device { get; }

        public IDeviceNode AddChild(DeviceInstance device) => AddChild(new DeviceNode(device));

        public IDeviceNode AddChild(IDeviceNode node)
        {
            children.Add(node ?? throw new ArgumentNullException(nameof(node)));
            return node;
        }

        /// <summary>
        /// Depth first, starting with this node.
        /// </summary>
        public Option<IDeviceNode> Find(DeviceInstanceId instanceId)
        {
            if (Device.InstanceId == instanceId)
            {
                return Option.Some<IDeviceNode>(this);
            }

            foreach (IDeviceNode child in children)
            {
                if (child.Find(instanceId).TryGet(out IDeviceNode found))
                {
                    return Option.Some(found);
                }
            }

            return Option.None<IDeviceNode>();
        }

        /// <summary>
        /// Looks only at the direct children.
        /// </summary>
        public bool HasChild(DeviceInstanceId instanceId) =>
            children.Any(child => child.Device.InstanceId == instanceId);

        /// <summary>
        /// A tree rooted at this node's device has its children merged in; a tree rooted at a known
        /// child is merged into that child, and any other tree becomes a new child.
        /// </summary>
        public void Merge(IDeviceNode root)
        {
            if (root.Device.InstanceId == Device.InstanceId)
            {
                foreach (IDeviceNode child in root.Children)
                {
                    MergeChild(child);
                }

                return;
            }

            MergeChild(root);
        }

        private void MergeChild(IDeviceNode node)
        {
            IDeviceNode existing = children.FirstOrDefault(child => child.Device.InstanceId == node.Device.InstanceId);
            if (existing != null)
            {
                existing.Merge(node);
            }
            else
            {
                AddChild(node);
            }
        }
    }
}
