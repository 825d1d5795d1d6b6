using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// The device container represents the physical device container in which one or more device instances are hosted.
    /// </summary>
    /// <remarks>
    /// <para>A device container can contain multiple hardware devices contained as children of the container root. For example, a multi-function printer device container contains two devices: one is a parent of the printer device and the other is a parent of the scanner device. However, if the printer and scanner devices were installed separately, they would have different container IDs.</para>
    /// </remarks>
    public class DeviceContainer
    {
        /// <summary>
        /// Holds at least one non-null root; the array passed in is kept as given.
        /// </summary>
        private readonly DeviceInstance[] roots;

        /// <summary>
        /// Device containers are composed of one or more device instances that represent the top level device instance for a container.
        /// </summary>
        /// <param name="id">Id of this container</param>
        /// <param name="roots">Root child instances of this container.</param>
        public DeviceContainer(DeviceContainerId id, params DeviceInstance[] roots)
        {
            // A null array is not guarded here, so passing null throws NullReferenceException.
            if (roots.Length == 0)
            {
                throw new ArgumentException("A container must have at least one root instance", nameof(roots));
            }

            if (roots.Any(root => root == null))
            {
                throw new ArgumentException("Container roots cannot be null", nameof(roots));
            }

            Id = id;
            this.roots = roots;
        }

        /// <summary>
        /// Returns the <paramref name="device" /> container.
        /// </summary>
        /// <remarks>
        /// If the <paramref name="device" /> doesn't specify the <see cref="PropertyId.Device.ContainerId" /> -and is therefor 
        /// not a container root - a device container will still be returned.
        /// </remarks>
        /// <param name="device">The device instance that want its container.</param>
        /// <returns>A device container describing the root of the <paramref name="device" />'s container.</returns>
        public static DeviceContainer For(DeviceInstance device)
        {
            // A device with no property set entry for the container id gets
            // DeviceContainerId.Invalid.
            DeviceContainerId containerId = device.GetContainerId();
            // Climbs from the device to the highest ancestor sharing its container id, so any
            // member of the container yields the same root.
            DeviceInstance containerRoot = GetContainerRoot(device, containerId);

            return new DeviceContainer(containerId, new[] {containerRoot});
        }

        internal static Option<DeviceContainer> For(IReadOnlyList<DeviceInstance> instances)
        {
            // An empty group yields None rather than throwing, since the constructor rejects zero
            // roots.
            if (instances.Count == 0)
                return Option.None<DeviceContainer>();

            // The first instance fixes the container id; every later instance must match it.
            DeviceContainerId containerId = instances[0].GetContainerId();
            var roots = new Dictionary<DeviceInstanceId, DeviceInstance>();
            foreach (DeviceInstance instance in instances)
            {
                if (instance.GetContainerId() != containerId)
                {
                    throw new ArgumentException("All instances must be from the same container", nameof(instances));
                }

                // Several instances usually climb to the same root, so roots are keyed by instance
                // id to keep each root once.
                DeviceInstance containerRoot = GetContainerRoot(instance, containerId);
                if (!roots.ContainsKey(containerRoot.InstanceId))
                {
                    roots.Add(containerRoot.InstanceId, containerRoot);
                }
            }

            // Roots come out in dictionary order, which is not guaranteed to match input order.
            return Option.Some(new DeviceContainer(containerId, roots.Values.ToArray()));
        }

        /// <summary>
        /// Stops at the first ancestor whose container id differs, so the result is the topmost
        /// unbroken run of same-container ancestors. If the device itself differs, the device is
        /// returned unchanged.
        /// </summary>
        internal static DeviceInstance GetContainerRoot(DeviceInstance device, DeviceContainerId containerId)
        {
            var root = device;
            foreach (DeviceInstance ancestor in device.GetSelfAndAncestors())
            {
                if (ancestor.GetContainerId() != containerId)
                {
                    break;
                }

                root = ancestor;
            }

            return root;
        }

        /// <summary>
        /// Unique container identifier
        /// </summary>
        public DeviceContainerId Id { get; }

        /// <summary>
        /// Returns <em>true</em> if the <paramref name="device" /> is part of this container, otherwise <em>false</em>.
        /// </summary>
        public bool Contains(DeviceInstance device)
        {
            // Reads the container property of the device on every call; a device without that
            // property has DeviceContainerId.Invalid.
            return device != null && device.GetContainerId() == Id;
        }

        /// <summary>
        /// Returns all children inside this container, including their children etc.
        /// </summary>
        public IEnumerable<DeviceTree> GetContainerDeviceTrees()
        {
            foreach (DeviceInstance root in roots)
            {
                var tree = new DeviceTree(root);
                // Only descendants inside this container are expanded, so child devices of other
                // containers are cut off from the tree.
                tree.ExpandDescendants(d => Contains(d));

                yield return tree;
            }
        }

        /// <summary>
        /// Gets all device instances that are part of this container.
        /// </summary>
        public IEnumerable<DeviceInstance> GetAllInstances()
        {
            // Walks full subtrees without filtering, so instances from other containers below a
            // root can appear; FindAll filters them.
            return roots.SelectMany(root => root.GetSelfAndDescendants());
        }

        /// <summary>
        /// Find the first child that matches the <paramref name="setupClass" />.
        /// </summary>
        /// <param name="setupClass">Setup class that the device instance will have.</param>
        /// <returns>First device instance to match the setup class.</returns>
        public Option<DeviceInstance> FindFirst(DeviceSetupClass setupClass)
        {
            return FindFirst(d => d.DeviceSetupClass == setupClass);
        }
        /// <summary>
        /// Find the first child that matches the <paramref name="predicate" />.
        /// </summary>
        /// <param name="predicate">Predicate that matches device instances.</param>
        /// <returns>First device instance to match the <paramref name="predicate" />.</returns>
        public Option<DeviceInstance> FindFirst(Func<DeviceInstance, bool> predicate)
        {
            return FindAll(predicate).FirstOrNone();
        }

        /// <summary>
        /// Find all children that matches the <paramref name="setupClass" />.
        /// </summary>
        /// <param name="setupClass">Setup class that the device instance will have.</param>
        /// <returns>All device instances that match the setup class.</returns>
        public IEnumerable<DeviceInstance> FindAll(DeviceSetupClass setupClass)
        {
            return FindAll(d => d.DeviceSetupClass == setupClass);
        }
        /// <summary>
        /// Find all children that matches the <paramref name="predicate" />.
        /// </summary>
        /// <param name="predicate">Predicate that matches device instances.</param>
        /// <returns>All device instances that match the <paramref name="predicate" />.</returns>
        public IEnumerable<DeviceInstance> FindAll(Func<DeviceInstance, bool> predicate)
        {
            // Lazy query: each enumeration walks the device tree again and reads container ids
            // anew.
            return from descendant in GetAllInstances()
                where Contains(descendant) && predicate(descendant)
                select descendant;
        }
    }

    /// <summary>
    /// Equality is by Guid value, so separately built ids with the same Guid compare equal.
    /// </summary>
    public sealed class DeviceContainerId : IEquatable<DeviceContainerId>
    {
        public DeviceContainerId(Guid value)
        {
            Value = value;
        }

        public static Option<DeviceContainerId> Parse(string containerId)
        {
            return Option<Guid>.From<string>(Guid.TryParse, containerId)
                .Map(id => new DeviceContainerId(id));
        }

        /// <summary>
        /// Pseudo-container representing built-in computer resources.
        /// </summary>
        /// <remarks>
        /// The System container isn't real, and will never change during the lifetime of a computer.It represents all system resources built-in to a Windows-based computer and is identified by a predefined instance ID of 00000000-0000-0000-FFFF-FFFFFFFFFFFF. 
        /// A device instance typically has the System container ID if the device instance is integral to the system board or chipset. The operating system can treat the device instances that have this container ID in a special manner.
        /// </remarks>
        public static readonly DeviceContainerId System = new DeviceContainerId(new Guid("00000000-0000-0000-ffff-ffffffffffff"));

        /// <summary>
        /// Used by GetContainerId when a device reports no Guid container id.
        /// </summary>
        public static readonly DeviceContainerId Invalid = new DeviceContainerId(Guid.Empty);

        public Guid Value { get; }

        public static bool operator ==(DeviceContainerId a, DeviceContainerId b)
        {
            // Null-safe: two nulls are equal, one null is unequal.
            if (!(a is null))
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(DeviceContainerId a, DeviceContainerId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceContainerId);
        }

        public bool Equals(DeviceContainerId other)
        {
            return !(other is null) && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
