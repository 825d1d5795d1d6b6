/*
 * Represents one node of the Configuration Manager device tree by its devnode handle, and walks
 * that tree through CM_Get_Parent, CM_Get_Child and CM_Get_Sibling. Each relative found is a new
 * DeviceInstance object, so one object's caches do not carry over to another object for the same
 * device. The property set is built lazily on first access, registry-property strings are cached
 * per object, and the child list is built once per object. The extension class reads the container
 * id from the property set and maps a missing property to Guid.Empty.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using static CytaDor.DeviceApis.ModelBase.Option;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceInstance : IDeviceInstance
    {
        private const string Unknown = "Unknown";
        /// <summary>
        /// Deferred so that PropertySet.Create runs only on the first GetPropertySet call, and then
        /// at most once per instance under Lazy's default mode.
        /// </summary>
        private readonly Lazy<PropertySet> propertySet;
        /// <summary>
        /// Keyed by registry property id. A failed query caches null, so a missing property is not
        /// queried again on this object.
        /// </summary>
        private readonly ConcurrentDictionary<uint, string> cachedProperties = new ConcurrentDictionary<uint, string>();

        private IReadOnlyList<DeviceInstance> children;

        public DeviceInstance(uint devInst, DeviceSetupClass deviceSetupClass, DeviceInstanceId instanceId)
        {
            DevInst = devInst;
            DeviceSetupClass = deviceSetupClass;
            InstanceId = instanceId;

            propertySet = new Lazy<PropertySet>(() => PropertySet.Create(DevInst));
        }

        /// <summary>
        /// Device instance handle
        /// </summary>
        public uint DevInst { get; }
        public DeviceSetupClass DeviceSetupClass { get; }
        public DeviceInstanceId InstanceId { get; }

        public IReadOnlyList<DeviceInstance> GetChildren()
        {
            // Built once: the first child is found, then siblings are followed until
            // CM_Get_Sibling fails or an id cannot be read. Later calls return the same list.
            if (children == null)
            {
                var childrenList = new List<DeviceInstance>();
                DeviceInstance child = GetChild().FirstOrDefault();
                while (child != null)
                {
                    childrenList.Add(child);
                    child = child.GetNextSibling().FirstOrDefault();
                }

                children = childrenList.AsReadOnly();
            }

            return children;
        }

        /// <summary>
        /// Walks depth-first in pre-order, yielding each child before its own subtree. For example,
        /// children A and B, where A has child C, yield A, C, B.
        /// </summary>
        public IEnumerable<DeviceInstance> GetDescendants()
        {
            IReadOnlyList<DeviceInstance> children = GetChildren();

            foreach (DeviceInstance child in children)
            {
                yield return child;

                foreach (DeviceInstance descendant in child.GetDescendants())
                {
                    yield return descendant;
                }
            }
        }

        public IEnumerable<DeviceInstance> GetSelfAndDescendants()
        {
            yield return this;
            foreach (DeviceInstance descendant in GetDescendants())
            {
                yield return descendant;
            }
        }

        public Option<DeviceInstance> GetParent() =>
            this.GetRelative(Discovery.CM_Get_Parent);

        public IEnumerable<DeviceInstance> GetAncestors() =>
            GetParent().Unfold(dev => dev.GetParent());

        public IEnumerable<DeviceInstance> GetSelfAndAncestors() =>
            Some(this).Unfold(dev => dev.GetParent());

        public PropertySet GetPropertySet() => propertySet.Value;

        public string GetDisplayName()
        {
            // Tries property 13, then property 1, then the literal "Unknown"; each lookup goes
            // through the per-object cache.
            return GetRegistryProperty(DevInst, 13, 256) ?? GetRegistryProperty(DevInst, 1, 256) ?? Unknown;
        }

        public string GetDescription()
        {
            return GetRegistryProperty(DevInst, 1, 256) ?? Unknown;
        }

        public string GetFriendlyName()
        {
            return GetRegistryProperty(DevInst, 13, 256) ?? Unknown;
        }

        private Option<DeviceInstance> GetChild() =>
            this.GetRelative(Discovery.CM_Get_Child);

        private Option<DeviceInstance> GetNextSibling() =>
            this.GetRelative(Discovery.CM_Get_Sibling);

        private Option<DeviceInstance> GetRelative(GetRelative getRelative)
        {
            // Any CONFIGRET other than success, including when no such relative exists, yields
            // None.
            CONFIGRET result = getRelative(out uint relativeHandle, DevInst, 0);
            if (result != CONFIGRET.CR_SUCCESS)
            {
                return None<DeviceInstance>();
            }

            // A relative whose instance id cannot be read or parsed is also None, which ends
            // sibling walks in GetChildren.
            return GetInstanceId(relativeHandle)
                .Map(instanceId =>
                {
                    DeviceSetupClass deviceClass = GetDeviceSetupClass(relativeHandle);

                    return new DeviceInstance(relativeHandle, deviceClass, instanceId);
                });
        }

        private static Option<DeviceInstanceId> GetInstanceId(uint deviceHandle)
        {
            var bufferSize = 1024;
            // Allocates 1024 bytes of unmanaged memory, freed in finally whether or not the call
            // succeeds.
            IntPtr pointer = Marshal.AllocHGlobal(bufferSize);

            try
            {
                CONFIGRET result = Discovery.CM_Get_Device_ID(deviceHandle, pointer, bufferSize, 0);
                if (result != CONFIGRET.CR_SUCCESS)
                {
                    return None<DeviceInstanceId>();
                }

                // Read as UTF-16, which matches how CM_Get_Device_ID is declared.
                var instanceString = Marshal.PtrToStringUni(pointer);
                if (instanceString == null)
                {
                    return None<DeviceInstanceId>();
                }

                return DeviceInstanceId.Parse(instanceString);
            }
            finally
            {
                if (pointer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pointer);
                }
            }
        }

        private static DeviceSetupClass GetDeviceSetupClass(uint deviceHandle)
        {
            // Property 9 is read as a string of at most 128 characters and parsed with the Guid
            // constructor. A failed query gives DeviceSetupClass.Undefined.
            var class_guid = QueryRegistryProperty(deviceHandle, 9, 128);
            if (class_guid != null)
            {
                return DeviceSetupClass.Get(new Guid(class_guid));
            }

            return DeviceSetupClass.Undefined;
        }

        private string GetRegistryProperty(uint deviceHandle, uint propertyId, int bufferSize)
        {
            return cachedProperties.GetOrAdd(propertyId, id =>
                QueryRegistryProperty(deviceHandle, id, bufferSize));
        }

        private static string QueryRegistryProperty(uint deviceHandle, uint propertyId, int bufferSize)
        {
            var buffer = new char[bufferSize];

            var regDataType = 0;

            // bufferSize is passed by reference and may be updated by the call, while the char
            // buffer keeps its original length.
            CONFIGRET result =
                Discovery.CM_Get_DevNode_Registry_Property(deviceHandle, propertyId, out regDataType, buffer,
                                                           ref bufferSize, 0);

            if (result != CONFIGRET.CR_SUCCESS)
            {
                return null;
            }

            // Text is cut at the first NUL, so a buffer holding "USB\0\0" gives "USB". If no NUL
            // appears, the whole buffer is used.
            return new string(buffer
                .TakeWhile(c => c != '\0')
                .ToArray());
        }
    }

    public static class DeviceInstanceExtensions
    {
        public static object GetPropertyValue(this IDeviceInstance deviceInstance,
                                              PropertyId propertyId)
        {
            if (deviceInstance == null)
            {
                throw new ArgumentNullException(nameof(deviceInstance));
            }

            if (deviceInstance.GetPropertySet().TryGetProperty(propertyId, out var property))
            {
                return property.GetValue();
            }

            // A missing property throws rather than returning null, which GetContainerId relies on
            // to detect absence.
            throw new DevicePropertyNotFoundException();
        }

        public static DeviceContainerId GetContainerId(this IDeviceInstance deviceInstance)
        {
            object containerId;
            try
            {
                containerId = GetPropertyValue(deviceInstance, PropertyId.Device.ContainerId);
            }
            catch (DevicePropertyNotFoundException)
            {
                containerId = null;
            }

            // A missing property, or a value that is not a Guid, becomes Guid.Empty, which equals
            // DeviceContainerId.Invalid.
            return new DeviceContainerId((containerId as Guid?) ?? Guid.Empty);
        }
    }
}
