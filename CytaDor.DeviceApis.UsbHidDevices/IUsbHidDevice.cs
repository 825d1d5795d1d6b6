/*
 * A USB HID device with a name, firmware version, serial number and top-level collections. Callers
 * can set output switches or output data, and get or set feature switches. Each of these calls is
 * addressed by a main usage page and a usage.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public interface IUsbHidDevice : IUsbDevice, IDisposable
    {
        string Name { get; }

        FirmwareVersion FirmwareVersion { get; }

        SerialNumber SerialNumber { get; }

        bool HasGnProtocolSupport { get; }

        ITopLevelCollectionCollection TopLevelCollections { get; }

        void SetOutputSwitch(UsagePage mainUsagePage, Usage usage, bool value);

        void SetOutputData(UsagePage mainUsagePage, Usage usage, byte[] value);

        bool GetFeatureSwitch(UsagePage mainUsagePage, Usage usage);

        void SetFeatureSwitch(UsagePage mainUsagePage, Usage usage, bool value);

    }
}
