/*
 * Reads one property of a device node through cfgmgr32, and reads it lazily. The first access to
 * the type or the bytes makes a null-buffer call to get the size, then fetches the value and
 * caches the type and byte pair for later reads. Lazy in its default mode also caches an exception
 * thrown during the fetch and rethrows it on later reads. GetValue turns the bytes into a string,
 * boolean, Guid or ushort according to the reported type, and returns the raw array for any other
 * type.
 */
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;
using System;
using System.Text;
using static CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods.Properties;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public class Property : IProperty
    {
        private readonly uint devInst;
        private readonly Lazy<(DEVPROPTYPE type, byte[] raw)> systemValue;

        public Property(uint devInst, PropertyId id)
        {
            this.devInst = devInst;
            Id = id ?? throw new ArgumentNullException(nameof(id));
            systemValue = new Lazy<(DEVPROPTYPE, byte[])>(GetSystemValue);
        }

        private DEVPROPTYPE Type => systemValue.Value.type;
        private byte[] Bytes => systemValue.Value.raw;

        public PropertyId Id { get; }

        public object GetValue() => InterpretValue();

        /// <summary>
        /// Decodes the bytes as UTF-16 and strips the trailing NUL characters of the native string.
        /// </summary>
        public string GetStringValue() => Encoding.Unicode.GetString(Bytes).TrimEnd('\0');

        private object InterpretValue()
        {
            switch (Type)
            {
                case DEVPROPTYPE.DEVPROP_TYPE_STRING:
                    return GetStringValue();
                case DEVPROPTYPE.DEVPROP_TYPE_BOOLEAN:
                    return BitConverter.ToBoolean(Bytes, 0);
                case DEVPROPTYPE.DEVPROP_TYPE_GUID:
                    return new Guid(Bytes);
                case DEVPROPTYPE.DEVPROP_TYPE_UINT16:
                    return BitConverter.ToUInt16(Bytes, 0);
            }

            // Every other type, including lists, other integer widths and binary data, comes back
            // as the raw byte array.
            return Bytes;
        }

        private (DEVPROPTYPE type, byte[] raw) GetSystemValue()
        {
            var propKey = Id.DevPropKey;
            var bufferSize = GetPropertyBufferSize(propKey);

            var buffer = new byte[(int)bufferSize];
            var result = Properties.CM_Get_DevNode_Property(devInst, ref propKey, out var type, buffer,
                ref bufferSize, 0);
            // Any non-zero result becomes a DevicePropertyException carrying the native code.
            if (result != (int)ErrorCode.Success)
            {
                throw new DevicePropertyException(result);
            }

            return (type, buffer);
        }

        private uint GetPropertyBufferSize(DEVPROPKEY propertyKey)
        {
            var bufferSize = 0U;
            var result = Properties.CM_Get_DevNode_Property(devInst, ref propertyKey, out _, IntPtr.Zero,
                ref bufferSize, 0);
            // With no buffer the call is expected to return NotDosDisk and put the needed byte
            // count in bufferSize; any other result, success included, throws.
            if (result != (int)ErrorCode.NotDosDisk)
            {
                throw new DevicePropertyException(result);
            }

            return bufferSize;
        }
    }
}
