/*
 * Keeps a snapshot of which properties a device node has and looks them up by identifier. Create
 * asks the native API for the key count, fills a key array, and wraps each key in a Property whose
 * value is fetched only on its first read. All lookups go through one dictionary keyed by
 * PropertyId, so HasProperty, GetProperty and HasPropertyValue always agree with TryGetProperty.
 */
using System.Runtime.InteropServices;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;
using CytaDor.DeviceApis.ModelBase;
using static CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public class PropertySet : IPropertySet
    {
        private readonly Dictionary<PropertyId, Property> properties;

        public PropertySet(uint devInst, IEnumerable<Property> properties)
        {
            // A duplicate identifier keeps its first occurrence instead of making ToDictionary
            // throw.
            this.properties = properties
                .GroupBy(p => p.Id)
                .ToDictionary(p => p.Key, p => p.First());

            DevInst = devInst;
        }

        public uint DevInst { get; }

        internal static PropertySet Create(uint devInst)
        {
            const Int32 maximumAttempts = 3;

            // A NotDosDisk result from the fetch starts another attempt with a fresh size. After
            // three such results the loop ends in the exception below.
            for (var attempt = 0; attempt < maximumAttempts; attempt++)
            {
                var requiredBufferSize = GetRequiredBufferSize(devInst);
                if (requiredBufferSize == 0)
                {
                    // If there are no properties defined for a device node,
                    // CM_Get_DevNode_Property_Keys() will return CR_SUCCESS,
                    // a buffer size of zero.
                    return new PropertySet(devInst, Array.Empty<Property>());
                }

                // The returned size is used as an element count for the key array.
                var buffer = new DEVPROPKEY[requiredBufferSize];
                var result =
                    Properties.CM_Get_DevNode_Property_Keys(devInst, buffer, ref requiredBufferSize, 0U);
                if (result == (int)ErrorCode.Success)
                {
                    // Select is deferred, but the constructor runs it once while building the
                    // dictionary; no property values are read at this point.
                    var propertySet = buffer.Select(key => new Property(devInst, new PropertyId(key)));
                    return new PropertySet(devInst, propertySet);
                }

                if (result != (int)ErrorCode.NotDosDisk)
                {
                    throw new DevicePropertyException(result);
                }
            }

            throw new DevicePropertyException("Failed to retrieve device properties after maximum retries");
        }

        private static uint GetRequiredBufferSize(uint devInst)
        {
            var bufferSize = 0U;
            var result = Properties.CM_Get_DevNode_Property_Keys(devInst, IntPtr.Zero, ref bufferSize, 0);
            // Both Success and NotDosDisk pass, and the caller tells them apart by the returned
            // size.
            if (result != (int)ErrorCode.NotDosDisk && result != (int)ErrorCode.Success)
            {
                throw new DevicePropertyException(result);
            }

            return bufferSize;
        }

        public bool HasProperty(PropertyId propertyId)
        {
            return TryGetProperty(propertyId, out var _);
        }

        public bool TryGetProperty(PropertyId propertyId, out Property property)
        {
            return properties.TryGetValue(propertyId, out property);
        }

        public Option<Property> GetProperty(PropertyId propertyId)
        {
            return TryGetProperty(propertyId, out var property) ? Option.Some(property) : Option.None<Property>();
        }

        public bool HasPropertyValue<T>(PropertyId propertyId, T value)
        {
            // The stored value is cast to T before the comparison, so a wrong T throws instead of
            // returning false. For example, a ushort property checked with T = int fails the
            // unboxing cast.
            return TryGetProperty(propertyId, out var property) && Equals((T)property.GetValue(), value);
        }

        public IEnumerator<IProperty> GetEnumerator()
        {
            // Yields one Property for each distinct identifier, in dictionary order.
            return properties.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
