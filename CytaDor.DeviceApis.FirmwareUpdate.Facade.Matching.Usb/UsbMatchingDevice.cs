/*
 * Wraps a USB HID device and its device object so firmware update can match them. Static facts
 * such as name, vendor, product and instance id come from the HID info. Busy state, firmware
 * version, update-mode product id and protocols come from the device object. GN queries are issued
 * only when the HID info says GN is supported.
 */
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb
{
    /// <summary>
    /// A USB device generating a <see cref="FirmwareUpdateProtocolId.Gusb"/> update protocol.
    /// </summary>
    public class UsbMatchingDevice : MatchingDevice, ITargetDeviceMatchingDevice
    {
        /// <summary>
        /// Its IsGnProtocolSupported flag gates every GN query here and also decides equality.
        /// </summary>
        private readonly UsbHidDeviceInfo deviceInfo;

        public UsbMatchingDevice(SerialNumber serialNumber, IDevice device, UsbHidDeviceInfo deviceInfo)
        {
            SerialNumber = serialNumber;
            UsbDevice = device;
            this.deviceInfo = deviceInfo;
        }

        public IDevice UsbDevice { get; }
        public IFwuDevice TargetDevice => UsbDevice;

        public override ConnectionType ConnectionType => ConnectionType.Usb;

        /// <inheritdoc/>
        public override async Task<bool> IsBusyAsync()
        {
            // Devices without GN support are reported idle without sending anything.
            if (!deviceInfo.IsGnProtocolSupported)
                return false;

            // The checks run in order and stop at the first true: general busy, then camera busy,
            // then camera busy at the secondary address.
            if (await TryIsBusyAsync(() => UsbDevice.IsBusyAsync()))
                return true;

            if (await TryIsBusyAsync(() => UsbDevice.IsCameraBusyAsync()))
                return true;

            // Passes acceptTimeout so that a timeout at the secondary address counts as not busy,
            // while a timeout on the first two checks propagates to the caller.
            if (await TryIsBusyAsync(() => UsbDevice.IsCameraBusyAsync(Address.SECONDARY), true))
                return true;

            return false;
        }

        private static Task<bool> TryIsBusyAsync(Func<Task<bool>> check) => TryIsBusyAsync(check, false);

        /// <summary>
        /// A negative acknowledgement always counts as not busy. A timeout is rethrown unless
        /// acceptTimeout is set, in which case it also yields false.
        /// </summary>
        private static async Task<bool> TryIsBusyAsync(Func<Task<bool>> check, bool acceptTimeout)
        {
            try
            {
                return await check();
            }
            catch (TimeoutException)
            {
                if (!acceptTimeout)
                    throw;
            }
            catch (GnpNackException)
            {
            }

            return false;
        }

        /// <inheritdoc/>
        public override SerialNumber SerialNumber { get; }
        /// <inheritdoc/>
        public override VendorId VendorId => deviceInfo.VendorId;
        /// <inheritdoc/>
        public override ProductId ProductId => deviceInfo.ProductId;

        /// <inheritdoc/>
        public override Task<string> GetNameAsync() => Task.FromResult(deviceInfo.Name);

        /// <inheritdoc/>
        public override DeviceInstanceId DeviceInstanceId => deviceInfo.DeviceInstanceId;

        /// <inheritdoc/>
        public override ProductId DfuProductId => UsbDevice.FirmwareUpdateModeProductId;

        /// <inheritdoc/>
        public override Task<FirmwareVersion> GetFirmwareVersionAsync() => UsbDevice.GetFirmwareVersionAsync();

        /// <inheritdoc/>
        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => UsbDevice.FirmwareUpdateProtocolId;

        /// <inheritdoc/>
        public override async Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync()
        {
            var supportedProtocols = new List<FirmwareUpdateProtocolId> { UsbDevice.FirmwareUpdateProtocolId };
            if (deviceInfo.IsGnProtocolSupported)
            {
                // Alternatives reported at the primary GNP address are kept only when the device
                // object lists them, and they follow the primary protocol, which is always first.
                var gnpProtocols = await UsbDevice.GetFirmwareUpdateProtocolsAsync(UsbDevice.PrimaryGnpAddress);
                supportedProtocols.AddRange(gnpProtocols.Where(protocol => UsbDevice.AlternativeFirmwareUpdateProtocolIds.Contains(protocol)));
            }

            return supportedProtocols;
        }

        public override string ToString() => deviceInfo.Name;

        /// <inheritdoc/>
        public override bool Equals(MatchingDevice other)
            => other != null && deviceInfo.IsGnProtocolSupported && SerialNumber == other.SerialNumber;
    }
}
