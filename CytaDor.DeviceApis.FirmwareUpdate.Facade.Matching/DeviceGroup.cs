/*
 * Presents several `MatchingDevice` instances that share one serial number as a single device.
 * Identity, ids, name, version and protocols all come from one preferred member, picked by a fixed
 * type rank. The `Matches` checks ask every member instead. Enumeration yields members in rank
 * order, best first.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using CytaDor.DeviceApis.DeviceAbstractions;
    using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching.Usb;
    using CytaDor.DeviceApis.UsbDeviceInformation;

    public class DeviceGroup : MatchingDevice, IEnumerable<MatchingDevice>
    {
        private readonly MatchingDevice[] devices;
        /// <summary>
        /// Computed on first access, then reused, so every delegated member reads from the same
        /// device even if ranking would later differ.
        /// </summary>
        private readonly Lazy<MatchingDevice> preferredDevice;

        public DeviceGroup(SerialNumber serialNumber, IEnumerable<MatchingDevice> devices)
        {
            this.SerialNumber = serialNumber;
            // `ToArray` snapshots the input, so later changes to the source sequence do not alter
            // the group.
            this.devices = devices.ToArray();
            this.preferredDevice = new Lazy<MatchingDevice>(this.GetPreferredDevice);
        }

        public override Task<bool> IsBusyAsync() => this.preferredDevice.Value.IsBusyAsync();

        public override SerialNumber SerialNumber { get; }

        public override Task<string> GetNameAsync() => this.preferredDevice.Value.GetNameAsync();

        public override VendorId VendorId => this.preferredDevice.Value.VendorId;

        public override ProductId ProductId => this.preferredDevice.Value.ProductId;

        public override DeviceInstanceId DeviceInstanceId => this.preferredDevice.Value.DeviceInstanceId;

        public override ProductId DfuProductId => this.preferredDevice.Value.DfuProductId;

        public override ConnectionType ConnectionType => this.preferredDevice.Value.ConnectionType;

        public override Task<FirmwareVersion> GetFirmwareVersionAsync() => this.preferredDevice.Value.GetFirmwareVersionAsync();

        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => this.preferredDevice.Value.PrimaryFirmwareUpdateProtocolId;

        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync() => this.preferredDevice.Value.GetFirmwareUpdateProtocolIdsAsync();

        /// <summary>
        /// Equality follows the preferred member's rules, e.g. a group led by an
        /// `OtaMatchingDevice` equals any `OtaMatchingDevice` with the same serial.
        /// </summary>
        public override bool Equals(MatchingDevice other) => this.preferredDevice.Value.Equals(other);

        public IEnumerator<MatchingDevice> GetEnumerator() => this.RankedDevices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

        /// <summary>
        /// Any member matching is enough, unlike the getters above, which consult only the
        /// preferred member.
        /// </summary>
        public override bool Matches(ProductId productId) => this.devices.Any(d => d.Matches(productId));

        public override bool Matches(DeviceInstanceId instanceId) => this.devices.Any(d => d.Matches(instanceId));

        public override bool MatchesDfuPid(ProductId productId) => this.devices.Any(d => d.MatchesDfuPid(productId));

        /// <summary>
        /// Re-ranked on each call rather than cached. On an empty group `First` throws
        /// `InvalidOperationException`, so every delegated member fails for such a group.
        /// </summary>
        public MatchingDevice GetPreferredDevice() => this.RankedDevices.First();

        /// <summary>
        /// `OrderBy` is stable, so members of equal rank keep their input order.
        /// </summary>
        private IEnumerable<MatchingDevice> RankedDevices => this.devices.OrderBy(GetDeviceRank);

        /// <summary>
        /// Example: a PanaCast device (5) plus a USB device (1) makes the USB device preferred. OTA
        /// devices on other connection types, and unlisted types, get 10 and rank last.
        /// </summary>
        private static int GetDeviceRank(MatchingDevice device)
        {
            // Lower value ranks higher. Sort ascending for preferred order.
            switch (device)
            {
                case UsbMatchingDevice _:
                    return 1;
                case ChildMatchingDevice _:
                    return 2;
                case OtaMatchingDevice ota when ota.ConnectionType == ConnectionType.BluetoothLe:
                    return 3;
                case OtaMatchingDevice ota when ota.ConnectionType == ConnectionType.BluetoothClassic:
                    return 4;
                case PanaCastMatchingDevice _:
                    return 5;
                case ReachMatchingDevice _:
                    return 6;
                case RecoverableMatchingDevice _:
                    return 7;
            }

            return 10;
        }
    }
}
