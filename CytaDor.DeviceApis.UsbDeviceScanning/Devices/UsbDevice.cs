using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbDeviceScanning.Devices
{
    /// <summary>
    /// One attached physical USB device: its device container, the USB device instance it was
    /// found by, and the USB and HID views built from them.
    /// </summary>
    public class UsbDevice
    {
        private readonly DeviceContainer container;
        private readonly IReadOnlyList<UsbDeviceInstanceId> knownInstanceIds;

        public UsbDevice(DeviceContainer container, UsbDeviceInstanceId instanceId, DeviceInstance usbInstance,
                         UsbDeviceInfo usbDeviceInfo, Option<UsbHidDeviceInfo> hidInfo)
        {
            this.container = container ?? throw new ArgumentNullException(nameof(container));
            InstanceId = instanceId ?? throw new ArgumentNullException(nameof(instanceId));
            UsbInstance = usbInstance ?? throw new ArgumentNullException(nameof(usbInstance));
            UsbDeviceInfo = usbDeviceInfo ?? throw new ArgumentNullException(nameof(usbDeviceInfo));
            HidInfo = hidInfo;

            // Kept from the moment the device was found, so the device can still be recognised by
            // any of its instances after it has been unplugged.
            knownInstanceIds = GetUsbInstanceIds().Concat(new[] {instanceId}).Distinct().ToArray();
        }

        public DeviceContainerId ContainerId => container.Id;

        public UsbDeviceInstanceId InstanceId { get; }

        public DeviceInstance UsbInstance { get; }

        public VendorId VendorId => InstanceId.VendorId;

        public UsbDeviceInfo UsbDeviceInfo { get; }

        public Option<UsbHidDeviceInfo> HidInfo { get; }

        public bool HasHidInterface => HidInfo.IsSome;

        public bool ContainsInstance(UsbDeviceInstanceId instanceId)
        {
            return knownInstanceIds.Contains(instanceId);
        }

        /// <summary>
        /// Reads the USB instances (device and interfaces) in the device container now.
        /// </summary>
        /// <exception cref="DeviceDisconnectedException">The device is no longer attached.</exception>
        public IReadOnlyList<UsbDeviceInstanceId> GetUsbInstanceIds()
        {
            try
            {
                return container.FindAll(instance => instance.InstanceId.Enumerator == DeviceEnumerator.Usb)
                                .Select(instance => instance.InstanceId)
                                .OfType<UsbDeviceInstanceId>()
                                .ToArray();
            }
            catch (Exception e) when (e is DevicePropertyException || e is DevicePropertyNotFoundException ||
                                      e is Win32Exception)
            {
                throw new DeviceDisconnectedException($"USB device {InstanceId} is disconnected.", e);
            }
        }

        public override string ToString() => InstanceId.ToString();
    }
}
