/*
 * Abstract base for devices discovered over different transports. Subclasses supply identity, ids,
 * connection type, name, firmware version and protocols, and define equality. The three `Matches`
 * helpers default to comparing one id each; `DeviceGroup` overrides them to ask all of its
 * members.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System;
    using System.Collections.Generic;
    using DeviceAbstractions;
    using UsbDeviceInformation;

    public abstract class MatchingDevice : IEquatable<MatchingDevice>
    {
        public abstract System.Threading.Tasks.Task<bool> IsBusyAsync();

        public abstract SerialNumber SerialNumber { get; }

        public abstract System.Threading.Tasks.Task<string> GetNameAsync();

        public abstract VendorId VendorId { get; }

        public abstract ProductId ProductId { get; }

        public abstract DeviceInstanceId DeviceInstanceId { get; }

        public abstract ProductId DfuProductId { get; }

        public abstract ConnectionType ConnectionType { get; }

        public abstract System.Threading.Tasks.Task<FirmwareVersion> GetFirmwareVersionAsync();

        public abstract FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId { get; }

        public abstract System.Threading.Tasks.Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync();

        /// <summary>
        /// Each implementation shown compares serial numbers, and only against its own type.
        /// </summary>
        public abstract bool Equals(MatchingDevice other);

        public virtual bool Matches(ProductId productId) => productId == this.ProductId;

        public virtual bool Matches(DeviceInstanceId instanceId) => instanceId == this.DeviceInstanceId;

        /// <summary>
        /// For PanaCast and Reach devices `DfuProductId` equals `ProductId`, so this accepts the
        /// same id as `Matches(ProductId)`.
        /// </summary>
        public virtual bool MatchesDfuPid(ProductId productId) => productId == this.DfuProductId;
    }
}
