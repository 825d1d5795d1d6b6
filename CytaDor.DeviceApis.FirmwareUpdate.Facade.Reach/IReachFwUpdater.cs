/*
 * Updates firmware from a file on the device identified by vendor id, product id and serial
 * number, optionally for all targets.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Reach
{
    public interface IReachFwUpdater : IDisposable
    {
        Task UpdateFirmware(string firmwarePath, VendorId vendorId, ProductId productId, 
            SerialNumber serialNumber, bool allTargets);
    }
}
