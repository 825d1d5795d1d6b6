using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;
using CytaDor.DeviceApis.LanvaRen.UsbHid;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices;
using Microsoft.Extensions.Logging.Abstractions;

namespace CytaDor.DeviceApis.FirmwareUpdate.QualcommHid
{
    /// <summary>
    /// Version reads for the Qualcomm HID update: the version a package carries and the version of
    /// the last package the device installed.
    /// </summary>
    internal static class UsbHidDeviceVersionExtensions
    {
        /// <summary>
        /// The main version of the firmware package (a build vector zip) that is to be copied to
        /// the device.
        /// </summary>
        public static Task<FirmwareVersion> ReadFileVersionAsync(this UsbHidDevice device, string packageFile)
        {
            return Task.Run(() =>
            {
                // A folder of its own: the updater unpacks the same package into the shared one.
                var buildVector = BuildVectorReader.Load(packageFile,
                    Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
                try
                {
                    return buildVector.MainVersion;
                }
                finally
                {
                    buildVector.Delete();
                }
            });
        }

        /// <summary>
        /// The version of the last installed package, read over GN protocol (IDENT VERSION) from
        /// the given GNP address of the device.
        /// </summary>
        public static async Task<FirmwareVersion> ReadLastFileVersionAsync(this UsbHidDevice device, int gnpAddress)
        {
            // The protocol does not own the collection, so the device stays open for the updater.
            using (var gnp = new GnProtocolOverUsbHid(NullLogger.Instance, device.TopLevelCollections.FirstOrDefault(x => x.MainUsagePage == UsagePage.GnProtocol), new RawPacketDataReader(), new GnpMutexOptions()))
            {
                var request = GnpPacket.CreateReadPacket(IDENTSubcommand.VERSION, Address.Get(gnpAddress));
                var response = await gnp.SendGnProtocolPacketAndWaitForResponseAsync(request);
                var version = AsciiString.From(response.Data, StringProperties.NULL_TERMINATED);
                return FirmwareVersion.From(new Version(version.Value));
            }
        }
    }
}
