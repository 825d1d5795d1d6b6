/*
 * Finds device containers, either one by id within an enumerator or all of them for an enumerator
 * or an interface class. A single lookup that finds nothing returns an empty Option.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceContainerSearcher
    {
        Option<DeviceContainer> Find(DeviceContainerId containerId, DeviceEnumerator enumerator);

        IReadOnlyList<DeviceContainer> FindAll(DeviceEnumerator enumerator);

        IReadOnlyList<DeviceContainer> FindAll(DeviceInterfaceClass interfaceClass);
    }
}
