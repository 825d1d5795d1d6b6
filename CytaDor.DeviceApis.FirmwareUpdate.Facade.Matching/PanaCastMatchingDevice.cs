/*
 * Describes a PanaCast camera found over USB, taking ids and serial from its `UsbDeviceInfo`.
 * Name, busy state, connection type and protocol are fixed values. The firmware version is fetched
 * once through a PanaCast API created from the factory, then cached.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using DeviceAbstractions;
    using DeviceApis.PanaCast;
    using UsbDeviceInformation;

    public class PanaCastMatchingDevice : MatchingDevice
    {
        public const int PanaCastVendorId = 0x2B93;
        private readonly UsbDeviceInfo device;
        private readonly IPanaCastApiFactory panaCastApiFactory;
        /// <summary>
        /// Null until the first `GetFirmwareVersionAsync` call, then reused.
        /// </summary>
        private FirmwareVersion firmwareVersion;

        public PanaCastMatchingDevice(UsbDeviceInfo device, IPanaCastApiFactory panaCastApiFactory)
        {
            this.device = device;
            this.panaCastApiFactory = panaCastApiFactory;
        }

        public override Task<bool> IsBusyAsync() => Task.FromResult(false);

        public override SerialNumber SerialNumber => this.device.SerialNumber;

        public override Task<string> GetNameAsync() => Task.FromResult("Fenlario PanaCast");

        public override VendorId VendorId => this.device.VendorId;

        public override ProductId ProductId => this.device.ProductId;

        public override DeviceInstanceId DeviceInstanceId => this.device.DeviceInstanceId;

        /// <summary>
        /// `DfuProductId` reuses the normal product id, so both `Matches` and `MatchesDfuPid`
        /// accept the same id.
        /// </summary>
        public override ProductId DfuProductId => this.device.ProductId;

        public override ConnectionType ConnectionType => ConnectionType.Usb;

        public override Task<FirmwareVersion> GetFirmwareVersionAsync()
        {
            // The query runs synchronously despite the `Task` return. The API is created per query
            // and disposed right after. There is no locking, so concurrent first calls may each
            // query.
            if (this.firmwareVersion == null)
            {
                using (IPanaCastApi api = this.panaCastApiFactory.CreateApi())
                {
                    PanaCastVersion version = api.GetFirmwareVersion(this.SerialNumber.Value);
                    this.firmwareVersion = FirmwareVersion.From(version.FirmwareVersion);
                }
            }

            return Task.FromResult(this.firmwareVersion);
        }

        public override FirmwareUpdateProtocolId PrimaryFirmwareUpdateProtocolId => FirmwareUpdateProtocolId.PanaCast;

        /// <summary>
        /// Empty even though the primary protocol is PanaCast.
        /// </summary>
        public override Task<IReadOnlyList<FirmwareUpdateProtocolId>> GetFirmwareUpdateProtocolIdsAsync() => Task.FromResult<IReadOnlyList<FirmwareUpdateProtocolId>>(new List<FirmwareUpdateProtocolId>());

        public override bool Equals(MatchingDevice other) => this.Equals(other as PanaCastMatchingDevice);

        /// <summary>
        /// Equal only to another PanaCast device with the same serial.
        /// </summary>
        private bool Equals(PanaCastMatchingDevice other) => other != null && this.SerialNumber == other.SerialNumber;
    }
}
