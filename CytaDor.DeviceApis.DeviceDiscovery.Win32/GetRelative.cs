/*
 * Delegate type for native calls that return a related node handle.
 */
namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    internal delegate NativeMethods.CONFIGRET GetRelative(out uint relativeHandle, uint deviceHandle, int flags);
}
