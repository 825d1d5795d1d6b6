/*
 * Reads a device's DFU product id over the GN protocol from a given address.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp
{
    internal static class GnpExtensions
    {
        public static async Task<ProductId> ReadDfuPidAsync(this IGnProtocol gnp, Address address)
        {
            var packet = await gnp.Read(IDENTSubcommand.DFU_PID, address);
            // The id is little-endian in the first two bytes; bytes 0x41 and 0x40 give 0x41 + 256
            // * 0x40 = 0x4041.
            return new ProductId(packet[0] + 256 * packet[1]);
        }
    }
}
