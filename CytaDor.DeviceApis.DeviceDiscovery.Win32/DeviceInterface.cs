/*
 * Pairs a device instance with one of its interfaces of a given class and that interface's device
 * path; DevInst forwards to the instance's handle.
 */
using CytaDor.DeviceApis.DeviceAbstractions;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceInterface
    {
        public DeviceInterface(DeviceInstance instance, DeviceInterfaceClass interfaceClass, string devicePath)
        {
            DeviceInstance = instance;
            InterfaceClass = interfaceClass;
            DevicePath = devicePath;
        }

        public DeviceInstance DeviceInstance { get; }
        public uint DevInst => DeviceInstance.DevInst;
        public DeviceInterfaceClass InterfaceClass { get; }
        public string DevicePath { get; }
    }
}
