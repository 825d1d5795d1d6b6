/*
 * Declares the cfgmgr32 imports for listing a device node's property keys and reading one
 * property, plus the native type enum and key struct. Each import has two overloads. The pointer
 * overload, called with IntPtr.Zero, asks only for the required size, and the array overload
 * receives the data.
 */
using System;
using System.Runtime.InteropServices;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods
{
    internal class Properties
    {
        /// <summary>
        /// These imports set SetLastError, so the marshaller saves the thread's last Win32 error
        /// after each call; callers still check the returned result code.
        /// </summary>
        [DllImport("Cfgmgr32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_DevNode_Property_Keys(uint dnDevInst, IntPtr pKeyArray, ref uint pulSize,
            uint ulFlags);

        /// <summary>
        /// The In and Out attributes make the marshaller copy the filled key entries back into the
        /// managed array.
        /// </summary>
        [DllImport("Cfgmgr32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern int CM_Get_DevNode_Property_Keys(uint dnDevInst,
            [Out] [In] DEVPROPKEY[] pKeyArray, ref uint pulSize,
            uint ulFlags);

        /// <summary>
        /// propertyBufferSize is a byte count, passed in as the buffer size and set on return to
        /// the size needed or used.
        /// </summary>
        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Unicode)]
        public static extern int CM_Get_DevNode_Property(uint dnDevInst,
            ref DEVPROPKEY propertyKey,
            out DEVPROPTYPE propertyType, IntPtr propertyBuffer,
            ref uint propertyBufferSize, uint flags);

        [DllImport("Cfgmgr32.dll", CharSet = CharSet.Unicode)]
        public static extern int CM_Get_DevNode_Property(uint dnDevInst, ref DEVPROPKEY propertyKey,
            out DEVPROPTYPE propertyType, Byte[] propertyBuffer,
            ref uint propertyBufferSize, uint flags);

        /// <summary>
        /// Values inside DEVPROP_TYPE_MASK are base types, and DEVPROP_TYPE_ARRAY and
        /// DEVPROP_TYPE_MODIFIER are flags or'ed onto them. For example, DEVPROP_TYPE_BINARY is
        /// 0x1000 | 0x3, an array of bytes.
        /// </summary>
        public enum DEVPROPTYPE : uint
        {
            DEVPROP_TYPE_EMPTY = 0x00000000,
            DEVPROP_TYPE_NULL = 0x00000001,
            DEVPROP_TYPE_SBYTE = 0x00000002,
            DEVPROP_TYPE_BYTE = 0x00000003,
            DEVPROP_TYPE_INT16 = 0x00000004,
            DEVPROP_TYPE_UINT16 = 0x00000005,
            DEVPROP_TYPE_INT32 = 0x00000006,
            DEVPROP_TYPE_UINT32 = 0x00000007,
            DEVPROP_TYPE_INT64 = 0x00000008,
            DEVPROP_TYPE_UINT64 = 0x00000009,
            DEVPROP_TYPE_FLOAT = 0x0000000A,
            DEVPROP_TYPE_DOUBLE = 0x0000000B,
            DEVPROP_TYPE_DECIMAL = 0x0000000C,
            DEVPROP_TYPE_GUID = 0x0000000D,
            DEVPROP_TYPE_CURRENCY = 0x0000000E,
            DEVPROP_TYPE_DATE = 0x0000000F,
            DEVPROP_TYPE_FILETIME = 0x00000010,
            DEVPROP_TYPE_BOOLEAN = 0x00000011,
            DEVPROP_TYPE_STRING = 0x00000012,

            DEVPROP_TYPE_SECURITY_DESCRIPTOR = 0x00000013,

            DEVPROP_TYPE_SECURITY_DESCRIPTOR_STRING = 0x00000014,
            DEVPROP_TYPE_DEVPROPKEY = 0x00000015,
            DEVPROP_TYPE_DEVPROPTYPE = 0x00000016,
            DEVPROP_TYPE_BINARY = 0x00001003,
            DEVPROP_TYPE_ERROR = 0x00000017,
            DEVPROP_TYPE_NTSTATUS = 0x00000018,
            DEVPROP_TYPE_STRING_INDIRECT = 0x00000019,

            DEVPROP_TYPE_MAX = 0x0000001B,

            DEVPROP_TYPE_ARRAY = 0x00001000,
            DEVPROP_TYPE_MODIFIER = 0x00002000,
            DEVPROP_TYPE_MASK = 0x00000FFF
        }

        /// <summary>
        /// The field order mirrors the native key, a 16-byte Guid followed by a 32-bit id, and a
        /// struct's default sequential layout keeps that order for marshalling.
        /// </summary>
        public struct DEVPROPKEY
        {
            public Guid fmtid;
            public UInt32 pid;
        }
    }
}
