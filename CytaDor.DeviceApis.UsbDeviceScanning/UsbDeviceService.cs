using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.DeviceDiscovery.Win32;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    /// <summary>
    /// Enumerates the USB devices attached at the moment of the call.
    /// </summary>
    public class UsbDeviceService : IUsbDeviceService
    {
        private readonly IDeviceInstanceSearcher instanceSearcher;
        private readonly IDeviceContainerSearcher containerSearcher;
        private readonly IUsbDeviceFactory usbDeviceFactory;

        public UsbDeviceService(IDeviceInstanceSearcher instanceSearcher, IDeviceContainerSearcher containerSearcher,
                                IUsbDeviceFactory usbDeviceFactory)
        {
            this.instanceSearcher = instanceSearcher;
            this.containerSearcher = containerSearcher;
            this.usbDeviceFactory = usbDeviceFactory;
        }

        public Option<UsbDevice> GetAttachedUsbDevice(UsbDeviceInstanceId instanceId)
        {
            try
            {
                return instanceSearcher.Find(instanceId)
                                       .Map(instance => usbDeviceFactory.CreateUsbDevice(
                                                DeviceContainer.For(instance), instanceId, instance));
            }
            catch (DeviceNotFoundException)
            {
                return Option.None<UsbDevice>();
            }
        }

        public IReadOnlyList<UsbDevice> GetAttachedUsbDevices(params VendorId[] vendorIds)
        {
            return GetAttachedUsbDevices(new UsbDeviceFilter(vendorIds));
        }

        /// <summary>
        /// One entry per USB device instance (not interface) that passes the filter, built with the
        /// device container it belongs to.
        /// </summary>
        public IReadOnlyList<UsbDevice> GetAttachedUsbDevices(UsbDeviceFilter filter)
        {
            return (from container in containerSearcher.FindAll(DeviceEnumerator.Usb)
                    from instance in container.FindAll(d => UsbDeviceConnectionTracker.IsUsbDevice(d.InstanceId))
                    let usbId = (UsbDeviceInstanceId)instance.InstanceId
                    where filter.Matches(usbId)
                    select usbDeviceFactory.CreateUsbDevice(container, usbId, instance))
                .ToArray();
        }
    }
}
