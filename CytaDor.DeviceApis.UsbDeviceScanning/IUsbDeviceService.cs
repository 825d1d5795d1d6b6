/*
 * Finds an attached UsbDevice by instance id as an Option that may be empty, or lists attached
 * devices filtered by vendor ids or by a UsbDeviceFilter.
 */
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbDeviceScanning.Devices;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.UsbDeviceScanning
{
    public interface IUsbDeviceService
    {
        Option<UsbDevice> GetAttachedUsbDevice(UsbDeviceInstanceId instanceId);

        IReadOnlyList<UsbDevice> GetAttachedUsbDevices(params VendorId[] vendorIds);

        IReadOnlyList<UsbDevice> GetAttachedUsbDevices(UsbDeviceFilter filter);
    }
}
