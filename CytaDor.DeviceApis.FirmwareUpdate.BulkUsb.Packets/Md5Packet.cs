/*
 * Command 4 with an empty payload, sent as a header with length zero.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    class Md5Packet : CommandPacket
    {
        private const int CmdMd5 = 4;

        protected override int CommandId => CmdMd5;
    }
}
