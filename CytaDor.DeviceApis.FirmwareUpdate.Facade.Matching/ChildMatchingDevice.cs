/*
 * Wraps a device that is reached through a parent device so that the matching layer can handle it
 * like any other MatchingDevice. The serial number and product ID come from the constructor. The
 * vendor ID, update-mode product ID, name and update protocol are read from the IOtaDevice. Busy
 * state and firmware version are queried through the parent IDevice at fixed addresses. The
 * firmware version is fetched once and then cached for the object's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public class ChildMatchingDevice : MatchingDevice, ITargetDeviceMatchingDevice
    {
        /// <summary>
        /// Cache for GetFirmwareVersionAsync; it stays null until the first successful read.
        /// </summary>
        private FirmwareVersion firmwareVersion = null;

        public ChildMatchingDevice(SerialNumber serialNumber, ProductId productId, IDevice parent, IOtaDevice otaDevice)
        {
            SerialNumber = serialNumber;
            ProductId = productId;
            ParentDevice = parent;
            ChildDevice = otaDevice;
        }

        public override SerialNumber SerialNumber { get; }

        public override VendorId VendorId => ChildDevice.FirmwareUpdateModeVendorId;

        public override ProductId ProductId { get; }

        public override ProductId DfuProductId => ChildDevice.FirmwareUpdateModeProductId;

        public IDevice ParentDevice { get; }

        public IOtaDevice ChildDevice { get; }

        public IFwuDevice TargetDevice => ChildDevice;

        public override ConnectionType ConnectionType => ConnectionType.Dongle;

        /// <summary>
        /// A GnpNackException from the parent is swallowed and reported as not busy; any other
        /// exception propagates to the caller.
        /// </summary>
        public override async Task<bool> IsBusyAsync()
        {
            var isBusy = false;
            try
            {
                isBusy = await ParentDevice.IsBusyAsync(Address.BASE);
            }
            catch (GnpNackException)
            {
            }
            return isBusy;
        }

        public override Task<string> GetNameAsync()
        {
            return Task.FromResult(ChildDevice.Name);
        }

        public override DeviceInstanceId DeviceInstanceId => new DeviceInstanceId(DeviceEnumerator.Unknown, null);

        public override async Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // If the parent call throws, nothing is cached and the next call retries; after one
            // success the same version is returned for every later call.
            return firmwareVersion ?? (firmwareVersion = await ParentDevice.GetFirmwareVersionAsync(Address.HS1));
        }

        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => ChildDevice.FirmwareUpdateProtocolId;

        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync()
        {
            // The list always holds exactly one entry, the same protocol that
            // PrimaryFirmwareUpdateProtocolId returns.
            return Task.FromResult<IReadOnlyList<FirmwareUpdateProtocolId>>(new List<FirmwareUpdateProtocolId> { ChildDevice.FirmwareUpdateProtocolId });
        }

        public override string ToString()
        {
            return ChildDevice.Name;
        }

        public override bool Equals(MatchingDevice other)
        {
            // Equality uses only the serial number, so this compares equal to any MatchingDevice
            // of any kind that has the same serial number.
            return other != null && SerialNumber == other.SerialNumber;
        }
    }
}
