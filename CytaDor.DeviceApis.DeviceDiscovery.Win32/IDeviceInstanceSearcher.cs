/*
 * Finds device info sets by interface class, by enumerator or by instance id. Get returns the
 * instance directly, while Find wraps a possible absence in an Option.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDeviceInstanceSearcher
    {
        DeviceInfoSet FindAll(DeviceInterfaceClass interfaceClass);
        DeviceInfoSet FindAll(DeviceEnumerator enumerator);

        DeviceInfoSet GetInfoSetFor(DeviceInstanceId instanceId);
        DeviceInstance Get(DeviceInstanceId instanceId);
        Option<DeviceInstance> Find(DeviceInstanceId instanceId);
    }
}
