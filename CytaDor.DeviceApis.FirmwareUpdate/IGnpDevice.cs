/*
 * Declares GNP device messaging and the OTA device contract built on it. Each read, write and
 * event names a target GNP address; reads and writes take a timeout, while SendEventAsync takes
 * none. Incoming packets surface through EventReceived, or a caller can obtain a wait handle for
 * packets matching a predicate. IInitializable offers a separate asynchronous initialization step.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    /// <summary>
    /// Generic interface used for communicating with devices
    /// supporting GNP packets and having a GNP address
    /// </summary>
    public interface IGnpDevice : IDisposable
    {
        Address PrimaryGnpAddress { get; }
        Task<PacketData> ReadAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout);
        Task WriteAsync(Address targetGnpAddress, Subcommand command, PacketData data, TimeSpan timeout);
        Task SendEventAsync(Address targetGnpAddress, Subcommand command, PacketData data);
        IPacketWaitHandle CreatePacketWaitHandle(Func<GnpPacket, bool> predicate);
        event EventHandler<GnpInputEventArgs> EventReceived;
    }

    public interface IInitializable
    {
        Task InitializeAsync();
    }

    /// <summary>
    /// Combines GNP messaging with firmware-update device properties, adding power, language,
    /// region and cradle-docking capabilities.
    /// </summary>
    public interface IOtaDevice : IFwuGnpDevice, IFwuDevice, IGnpDevice
    {
        VendorId FirmwareUpdateModeVendorId { get; }
        bool IsSelfPowered { get; }
        bool SupportsLanguageCode { get; }
        bool SupportsTunePackRegion { get; }
        bool MustBeDockedInCradleAfterFwUpdate { get; }
    }
}
