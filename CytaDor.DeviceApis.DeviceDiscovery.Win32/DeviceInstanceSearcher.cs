/*
 * Opens SetupAPI device information sets with SetupDiGetClassDevs, selecting devices by interface
 * class, by enumerator or by a single instance id, and hands the open set to the caller, who must
 * dispose it. The class and enumerator queries turn a failed open into an empty set, while the
 * instance-id query throws DeviceNotFoundException. Find and Get read the first entry of the
 * instance-id set and close it before returning.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceInstanceSearcher : IDeviceInstanceSearcher
    {
        public DeviceInfoSet FindAll(DeviceInterfaceClass interfaceClass)
        {
            Guid classId = interfaceClass.Id;

            IntPtr handle =  Discovery.SetupDiGetClassDevs(ref classId,
                                                                System.IntPtr.Zero,
                                                                System.IntPtr.Zero,
                                                                Discovery.DiGetClassFlags.DIGCF_DEVICEINTERFACE |
                                                                Discovery.DiGetClassFlags.DIGCF_PRESENT);

            // -1 is the invalid-handle value SetupDiGetClassDevs returns on failure. Returning an
            // empty list keeps the caller's using block and enumeration working.
            if (handle.ToInt64() == -1)
            {
                return DeviceInfoSet.Empty();
            }

            return new DeviceInfoSet(handle);
        }

        public DeviceInfoSet FindAll(DeviceEnumerator enumerator)
        {
            // No class Guid is given and DIGCF_ALLCLASSES is set, so the enumerator string alone
            // limits the set.
            IntPtr handle = Discovery.SetupDiGetClassDevs(0, enumerator.Key, System.IntPtr.Zero,
                                                       Discovery.DiGetClassFlags.DIGCF_ALLCLASSES |
                                                       Discovery.DiGetClassFlags.DIGCF_PRESENT);

            if (handle.ToInt64() == -1)
            {
                return DeviceInfoSet.Empty();
            }

            return new DeviceInfoSet(handle);
        }

        public DeviceInfoSet GetInfoSetFor(DeviceInstanceId instanceId)
        {
            IntPtr result = Discovery.SetupDiGetClassDevs(0, instanceId.Value, System.IntPtr.Zero,
                                                       Discovery.DiGetClassFlags.DIGCF_ALLCLASSES |
                                                       Discovery.DiGetClassFlags.DIGCF_DEVICEINTERFACE);
            if (result.ToInt64() == -1)
            {
                throw new DeviceNotFoundException();
            }

            return new DeviceInfoSet(result);
        }

        public Option<DeviceInstance> Find(DeviceInstanceId instanceId)
        {
            using (var infoSet = GetInfoSetFor(instanceId))
            {
                // FirstOrNone reads only the first entry, inside the using block, before the
                // handle is destroyed.
                return infoSet.GetInstancesInSet().FirstOrNone();
            }
        }

        public DeviceInstance Get(DeviceInstanceId instanceId)
        {
            return Find(instanceId)
               .SomeOrThrow(() => throw new DeviceNotFoundException());
        }

    }
}
