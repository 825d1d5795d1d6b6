/*
 * Wraps a SetupAPI device information set handle and turns its entries into DeviceInstance and
 * DeviceInterface objects. The owner must call Dispose to destroy the list. Both enumerators are
 * lazy and call into the handle while they are iterated, so they must be read fully before
 * disposal. For each entry, the instance id string is read and parsed, and a failure there throws
 * out of the enumeration.
 */
using System;
using System.Collections.Generic;
using System.Text;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using static CytaDor.DeviceApis.ModelBase.Option;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public sealed class DeviceInfoSet : IDisposable
    {
        /// <summary>
        /// This capacity, in characters, is passed both to the StringBuilder and to
        /// SetupDiGetDeviceInstanceId, so the two stay in step.
        /// </summary>
        private const int BUFFER_SIZE = 1024;

        internal DeviceInfoSet(IntPtr handle)
        {
            Handle = handle;
        }

        internal static DeviceInfoSet Empty()
        {
            // DeviceInstanceSearcher uses this when a class query fails, giving callers a set with
            // no entries that still has a handle to destroy.
            return new DeviceInfoSet(Discovery.SetupDiCreateDeviceInfoList(IntPtr.Zero, IntPtr.Zero));
        }

        public void Dispose()
        {
            Discovery.SetupDiDestroyDeviceInfoList(Handle);
        }

        internal IntPtr Handle { get; }

        public IEnumerable<DeviceInstance> GetInstancesInSet()
        {
            var deviceInfo = Discovery.SP_DEVINFO_DATA.Create();

            // Indexes run from 0 upward until SetupDiEnumDeviceInfo returns false, which ends the
            // enumeration. The same struct is reused and refilled for each index.
            for (var index = 0; Discovery.SetupDiEnumDeviceInfo(Handle, index, ref deviceInfo); index++)
            {
                yield return CreateInstance(deviceInfo);
            }
        }

        private DeviceInstance CreateInstance(Discovery.SP_DEVINFO_DATA deviceInfo)
        {
            var instanceIdBuffer = new StringBuilder(BUFFER_SIZE);
            if (Discovery.SetupDiGetDeviceInstanceId(Handle, ref deviceInfo, instanceIdBuffer, BUFFER_SIZE,
                                                     out _) &&
                Option.From(DeviceInstanceId.Parse(instanceIdBuffer.ToString())).TryGet(out var instanceId))
            {
                return new DeviceInstance(deviceInfo.DevInst, DeviceSetupClass.Get(deviceInfo.ClassGuid),
                                          instanceId);
            }

            // Reached when the id query fails or when its text does not parse as a
            // DeviceInstanceId.
            throw Win32Exception.FromLastWin32Error();
        }

        public IEnumerable<DeviceInterface> GetInterfacesInSet(DeviceInterfaceClass interfaceClass)
        {
            Guid classId = interfaceClass.Id;
            var success = true;

            var instanceNr = 0;
            while (success)
            {
                Discovery.SP_DEVICE_INTERFACE_DATA deviceInterfaceData = Discovery.SP_DEVICE_INTERFACE_DATA.Create();
                deviceInterfaceData.Flags = 0;
                deviceInterfaceData.Reserved = IntPtr.Zero;

                // Interfaces of one class are enumerated by index across the whole set, and a
                // false return ends the loop.
                success = Discovery.SetupDiEnumDeviceInterfaces(Handle, IntPtr.Zero, ref classId, instanceNr,
                                                                ref deviceInterfaceData);
                if (!success)
                {
                    break;
                }

                var requiredSize = 0;

                Discovery.SP_DEVICE_INTERFACE_DETAIL_DATA deviceInterfaceDetailData =
                    Discovery.SP_DEVICE_INTERFACE_DETAIL_DATA.Create();
                Discovery.SP_DEVINFO_DATA deviceInfo = Discovery.SP_DEVINFO_DATA.Create();

                // This first call passes no buffer and only fills requiredSize; its result is
                // ignored. That size then goes to the second call, which fills the detail struct
                // and the owning device's info.
                Discovery.SetupDiGetDeviceInterfaceDetailBuffer(Handle, ref deviceInterfaceData, IntPtr.Zero, 0,
                                                                ref requiredSize, IntPtr.Zero);

                if (Discovery.SetupDiGetDeviceInterfaceDetail(Handle, ref deviceInterfaceData,
                                                                         ref deviceInterfaceDetailData, requiredSize,
                                                                         ref requiredSize, ref deviceInfo))
                {
                    DeviceInstance instance = CreateInstance(deviceInfo);
                    yield return new DeviceInterface(instance, interfaceClass, deviceInterfaceDetailData.devicePath);
                }

                instanceNr++;
            }
        }
    }
}
