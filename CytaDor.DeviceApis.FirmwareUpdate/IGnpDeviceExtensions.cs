/*
 * Extension helpers over GNP devices, in three groups. Event wait handles narrow the device's
 * packet wait handle to Event packets with a given subcommand or payload test. The Wait overloads
 * add a timeout that becomes a chosen exception. Command helpers each read one subcommand through
 * a private ReadAsync, which falls back to the primary address when none is given, then decode the
 * reply bytes into a typed value such as a device type, version, region, language or flag.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public static class IGnpDeviceAwaiterExtensions
    {
        public static IPacketWaitHandle CreateEventWaitHandle(this IGnpDevice gnpDevice, Func<GnpPacket, bool> predicate)
        {
            // The packet type is tested first, so predicate runs only for events.
            return gnpDevice.CreatePacketWaitHandle(packet => packet.Type == PacketType.Event && predicate(packet));
        }

        public static IPacketWaitHandle CreateEventWaitHandle(this IGnpDevice gnpDevice, Subcommand subcommand)
        {
            return gnpDevice.CreateEventWaitHandle(packet => packet.Subcommand == subcommand);
        }

        public static IPacketWaitHandle CreateEventWaitHandle(this IGnpDevice gnpDevice, Subcommand subcommand, Func<PacketData, bool> dataPredicate)
        {
            return gnpDevice.CreateEventWaitHandle(packet => packet.Subcommand == subcommand && dataPredicate(packet.Data));
        }
    }

    public static class IPacketWaitHandleExtensions
    {
        /// <summary>
        /// Only a cancellation caused by this method's own timer becomes createTimeoutError's
        /// exception; other OperationCanceledExceptions pass through. The timer source is disposed
        /// when the wait ends.
        /// </summary>
        public static async Task<GnpPacket> Wait(this IPacketWaitHandle waitHandle, TimeSpan timeout, Func<Exception> createTimeoutError)
        {
            using (var timeoutTokenSource = new System.Threading.CancellationTokenSource(timeout))
            {
                try
                {
                    return await waitHandle.Wait(timeoutTokenSource.Token);
                }
                catch (OperationCanceledException) when (timeoutTokenSource.IsCancellationRequested)
                {
                    throw createTimeoutError();
                }
            }
        }

        /// <summary>
        /// In this default form, a timeout raises a FirmwareUpdateFailedException carrying
        /// timeoutMessage.
        /// </summary>
        public static Task<GnpPacket> Wait(this IPacketWaitHandle waitHandle, TimeSpan timeout, string timeoutMessage)
        {
            return waitHandle.Wait(timeout, () => new FirmwareUpdateFailedException(timeoutMessage));
        }
    }

    public static class IGnpDeviceCommandExtensions
    {
        /// <summary>
        /// Byte 0 of the TYPE reply is not used; byte 1 is the group and byte 2 the identifier. A
        /// reply [x, 2, 5] therefore gives ProductTypeId 517.
        /// </summary>
        public static async Task<DeviceType> GetDeviceTypeAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            var result = await gnpDevice.ReadAsync(IDENTSubcommand.TYPE, targetGnpAddress);
            var group = result[1];
            var identifier = result[2];
            return new DeviceType(group, identifier);
        }

        /// <summary>
        /// The ID reply is read as a string and handed to SerialNumber.Parse.
        /// </summary>
        public static async Task<SerialNumber> GetSerialNumberAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            return SerialNumber.Parse(await gnpDevice.GetStringPropertyAsync(IDENTSubcommand.ID, targetGnpAddress));
        }

        /// <summary>
        /// The reply is read as a null-terminated ASCII string and parsed by System.Version, so it
        /// must look like "1.2.3"; other text makes the Version constructor throw. The same holds
        /// for the graphics, language pack and tunes pack versions below.
        /// </summary>
        public static async Task<FirmwareVersion> GetGnpFirmwareVersionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            return FirmwareVersion.From(new Version(await gnpDevice.GetStringPropertyAsync(IDENTSubcommand.VERSION, targetGnpAddress)));
        }

        public static async Task<FirmwareVersion> GetGraphicsFirmwareVersionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            return FirmwareVersion.From(new Version(await gnpDevice.GetStringPropertyAsync(IDENTSubcommand.GRAPHICS_VERSION, targetGnpAddress)));
        }

        public static async Task<FirmwareVersion> GetLanguagePackFirmwareVersionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            return FirmwareVersion.From(new Version(await gnpDevice.GetStringPropertyAsync(IDENTSubcommand.LANGUAGE_PACK_VERSION, targetGnpAddress)));
        }

        public static async Task<FirmwareVersion> GetTunePackFirmwareVersionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            return FirmwareVersion.From(new Version(await gnpDevice.GetStringPropertyAsync(IDENTSubcommand.TUNES_PACK_VERSION, targetGnpAddress)));
        }

        /// <summary>
        /// Writes the FIRMWARE_UPDATE_OVER_DFU subcommand; unlike the reads, it takes no address
        /// argument.
        /// </summary>
        public static Task FirmwareUpdateOverDfuAsync(this IGnpDevice gnpDevice)
        {
            return gnpDevice.WriteAsync(DFUSubcommand.FIRMWARE_UPDATE_OVER_DFU);
        }

        public static async Task<RegionId> GetTunePackRegionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            var result = await gnpDevice.ReadAsync(IDENTSubcommand.TUNES_PACK_REGION, targetGnpAddress);
            // Only the first reply byte is used as the region id.
            return new RegionId(result[0]);
        }

        public static async Task<RegionId> GetLanguagePackRegionAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            // As with the other reads, the null default falls back to the primary address.
            var result = await gnpDevice.ReadAsync(IDENTSubcommand.LANGUAGE_PACK_REGION, targetGnpAddress);
            return new RegionId(result[0]);
        }

        public static async Task<LanguageId> GetLanguageCodeAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            var result = await gnpDevice.ReadAsync(CONFIGSubcommand.CURRENT_LANGUAGE, targetGnpAddress);
            // The code is little-endian over two bytes: [0x09, 0x04] gives 9 + 4*256 = 1033.
            return new LanguageId(result[0] + (result[1] * 256));
        }

        public static async Task<LanguageId> GetTunesLanguageCodeAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            var result = await gnpDevice.ReadAsync(CONFIGSubcommand.CURRENT_TUNES_LANGUAGE, targetGnpAddress);
            return new LanguageId(result[0] + (result[1] * 256));
        }

        public static async Task<bool> IsHeadsetDockedAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            var result = await gnpDevice.ReadAsync(DEVICESubcommand.CHECK_DOCKED_HEADSET, targetGnpAddress);
            var status = result[0];
            // Any nonzero first byte counts as docked.
            return status != 0;
        }

        /// <summary>
        /// Needs at least three bytes (value pack, service pack, quick fix); shorter replies give
        /// an empty string. Zero parts are left out: [1, 2, 3] gives "Value Pack 1, Service Pack 2
        /// Quick Fix 3", and [0, 2, 0] gives "Service Pack 2". Quick fix always gets a leading
        /// space, so [0, 0, 3] gives " Quick Fix 3".
        /// </summary>
        public static async Task<string> GetValueAndServicePackStringAsync(this IGnpDevice gnpDevice, Address targetGnpAddress = null)
        {
            PacketData result = await gnpDevice.ReadAsync(IDENTSubcommand.VERSION1, targetGnpAddress);

            if (result.Length > 2)
            {
                var builder = new System.Text.StringBuilder();
                var valuePack = result[0];
                var servicePack = result[1];
                var quickFix = result[2];

                if (valuePack != 0)
                {
                    builder.AppendFormat("Value Pack {0}", valuePack);
                }

                if (servicePack != 0)
                {
                    if (valuePack != 0)
                    {
                        builder.Append(", ");
                    }

                    builder.AppendFormat("Service Pack {0}", servicePack);
                }

                if (quickFix != 0)
                {
                    builder.AppendFormat(" Quick Fix {0}", quickFix);
                }

                return builder.ToString();
            }

            return string.Empty;
        }

        private static async Task<string> GetStringPropertyAsync(this IGnpDevice gnpDevice, Subcommand subcommand, Address gnpAddress)
        {
            var data = await gnpDevice.ReadAsync(subcommand, gnpAddress);
            return AsciiString.From(data, StringProperties.NullTerminated).Value;
        }

        private static Task<PacketData> ReadAsync(this IGnpDevice gnpDevice, Subcommand subcommand, Address gnpAddress)
        {
            // A null address means the device's primary address; the request carries an empty
            // payload.
            gnpAddress = gnpAddress ?? gnpDevice.PrimaryGnpAddress;
            return gnpDevice.ReadAsync(gnpAddress, subcommand, PacketData.Empty);
        }

        /// <summary>
        /// A first reply byte of 0 means locked. NACKs for an unknown subcommand, access denied or
        /// an illegal parameter are taken as no lock and return false; any other NACK or error
        /// propagates. A null address still falls back to the primary address through ReadAsync.
        /// </summary>
        public static async Task<bool> IsLockedAsync(this IGnpDevice gnpDevice, Address targetGnpAddress)
        {
            try
            {
                PacketData lockStatus = await gnpDevice.ReadAsync(DEVICESubcommand.SECURITY_UNLOCK_KEY, targetGnpAddress);
                const int lockedStatus = 0;
                return lockStatus[0] == lockedStatus;
            }
            catch (GnpNackException ex)
            {
                if (ex.Nack == NACKSubcommand.UNKNOWN_SUB_CMD ||
                    ex.Nack == NACKSubcommand.ACCESS_DENIED ||
                    ex.Nack == NACKSubcommand.ILLEGAL_PARAM)
                {
                    // Not locked
                    return false;
                }

                throw;
            }
        }
    }
}
