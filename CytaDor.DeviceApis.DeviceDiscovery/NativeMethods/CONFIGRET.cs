namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods
{
    /// <summary>
    /// Result codes of the Configuration Manager (cfgmgr32) calls; values are the native CR_* codes.
    /// </summary>
    internal enum CONFIGRET : uint
    {
        CR_SUCCESS = 0x00000000,
        CR_DEFAULT = 0x00000001,
        CR_OUT_OF_MEMORY = 0x00000002,
        CR_INVALID_POINTER = 0x00000003,
        CR_INVALID_FLAG = 0x00000004,
        CR_INVALID_DEVNODE = 0x00000005,
        CR_NO_SUCH_DEVNODE = 0x0000000D,
        CR_BUFFER_SMALL = 0x0000001A,
        CR_NO_SUCH_VALUE = 0x00000025,
        CR_INVALID_DEVICE_ID = 0x0000001E
    }
}
