/*
 * Holds a root device node and finds a node by instance id, returning empty when it is absent.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceTree
    {
        IDeviceNode Root { get; }

        Option<IDeviceNode> Find(DeviceInstanceId instanceId);
    }
}
