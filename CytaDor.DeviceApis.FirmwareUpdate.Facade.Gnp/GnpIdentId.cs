/*
 * Fetches a device's ID text over the GN protocol with one read request to the given address.
 */
using CytaDor.DeviceApis.LanvaRen;
using CytaDor.DeviceApis.LanvaRen.DataTypes;

using System;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp
{
    public static class GnpIdentId
    {
        public static async Task<string> ReadAsync(IGnProtocol gnProtocol, byte gnDestinationAddress)
        {
            var request = GnpPacket.CreateReadPacket(
                IDENTSubcommand.ID,
                Address.Get(gnDestinationAddress));

            var response = await gnProtocol.SendGnProtocolPacketAndWaitForResponseAsync(request);

            // Reply bytes are decoded as ASCII text that ends with a null terminator.
            return AsciiString.From(response.Data, StringProperties.IncludesTrailingNullTermination).Value;
        }
    }
}
