/*
 * Represents one USB HID device: identity values are copied from the device info at construction,
 * and each of its top-level collections is wrapped once. The switch and data methods pick the
 * first top-level collection whose main usage page matches, open it and pass the call on. Equality
 * and hashing use only the device instance ID, and disposing disposes every top-level collection.
 */
using System;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public sealed class UsbHidDevice : IUsbHidDevice
    {
        public UsbHidDevice(ILogger logger, UsbHidDeviceInfo deviceInfo)
        {
            Name = deviceInfo.Name;
            VendorId = deviceInfo.VendorId;
            ProductId = deviceInfo.ProductId;
            FirmwareVersion = deviceInfo.FirmwareVersion;
            SerialNumber = deviceInfo.SerialNumber;
            DeviceInstanceId = deviceInfo.DeviceInstanceId;
            HasGnProtocolSupport = deviceInfo.IsGnProtocolSupported;

            // The Select is lazy, but TopLevelCollectionCollection copies it into an array, so
            // each TopLevelCollection is constructed exactly once here.
            TopLevelCollections = new TopLevelCollectionCollection(
                deviceInfo.TopLevelCollections
                    .Select(devIfInfo =>
                    {
                        return new TopLevelCollection(logger, devIfInfo);
                    }));
        }

        public string Name { get; }

        public VendorId VendorId { get; }

        public ProductId ProductId { get; }

        public FirmwareVersion FirmwareVersion { get; }

        public SerialNumber SerialNumber { get; }

        public UsbDeviceInstanceId DeviceInstanceId { get; }

        public bool HasGnProtocolSupport { get; }

        public ITopLevelCollectionCollection TopLevelCollections { get; }

        public ITopLevelCollection GetTopLevelCollection(UsagePage usagePage)
        {
            return TopLevelCollections.GetFirst(usagePage);
        }

        public void SetOutputSwitch(UsagePage mainUsagePage, Usage usage, bool value)
        {
            WithOpenTopLevelCollection(mainUsagePage, (tlc) => tlc.SetOutputSwitch(usage, value));
        }

        public void SetOutputData(UsagePage mainUsagePage, Usage usage, byte[] value)
        {
            WithOpenTopLevelCollection(mainUsagePage, (tlc) => tlc.SetOutputData(usage, value));
        }

        public bool GetFeatureSwitch(UsagePage mainUsagePage, Usage usage)
        {
            var output = false;

            // The lambda assigns the feature value to the captured local, which is returned once
            // the call completes.
            WithOpenTopLevelCollection(mainUsagePage, (tlc) => output = tlc.GetFeatureSwitch(usage));

            return output;
        }

        public void SetFeatureSwitch(UsagePage mainUsagePage, Usage usage, bool value)
        {
            WithOpenTopLevelCollection(mainUsagePage, (tlc) => tlc.SetFeatureSwitch(usage, value));
        }

        private void WithOpenTopLevelCollection(UsagePage mainUsagePage, Action<ITopLevelCollection> action)
        {
            // Throws TopLevelCollectionNotFoundException through GetFirst when no collection has
            // this main usage page.
            var topLevelCollection = GetTopLevelCollection(mainUsagePage);
            topLevelCollection.Open();

            action.Invoke(topLevelCollection);
        }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            // Anything that is not a UsbHidDevice becomes null and compares unequal.
            return Equals(obj as UsbHidDevice);
        }

        public bool Equals(IUsbHidDevice other)
        {
            // Two instances are equal when they share a device instance ID, whatever their other
            // properties; GetHashCode uses the same key so hashed collections agree with Equals.
            return other != null &&
                   DeviceInstanceId == other.DeviceInstanceId;
        }

        public override int GetHashCode()
        {
            return DeviceInstanceId.GetHashCode();
        }

        public void Dispose()
        {
            TopLevelCollections.Dispose();
        }
    }
}
