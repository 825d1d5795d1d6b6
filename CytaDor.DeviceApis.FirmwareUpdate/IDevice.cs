/*
 * Defines the outcome of matching a device description, and the device contract a firmware updater
 * works with. That contract joins the update and packet interfaces with an instance id, capability
 * flags, a switch into update mode and a docking requirement.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public enum DeviceInfoMatch
    {
        /// <summary>
        /// NotFound is 0, the type's default, and each alias shares its base value, so a switch
        /// cannot list both.
        /// </summary>
        NotFound,
        NormalMode,
        DfuMode,

        // Names used by the device factories and matching hubs, as aliases of the results above.
        NoMatch = NotFound,
        None = NotFound,
        UnknownDevice = NotFound,
        ProductModeMatch = NormalMode,
        NotRecovery = NormalMode,
        KnownNormalMode = NormalMode,
        FwUpdateModeMatch = DfuMode,
        InRecovery = DfuMode,
        KnownFirmwareUpdateMode = DfuMode
    }

    public interface IDevice : IFwuGnpDevice, IFwuDevice, IGnpDevice, IDisposable
    {
        UsbDeviceInstanceId DeviceInstanceId { get; }
        IReadOnlyList<FirmwareUpdateProtocolId> AlternativeFirmwareUpdateProtocolIds { get; }
        bool HasGnpAddress2 { get; }
        bool HasDockableHeadset { get; }
        bool SupportsLanguagePackRegion { get; }
        bool SupportsTunePackRegion { get; }
        bool SupportsLanguageCode { get; }

        Task EnterFwUpdateModeAsync();

        bool MustBeDockedInCradleAfterFirmwareUpdate { get; }
    }
}
