/*
 * Command 3 with an empty payload, so its frame is only a header with length zero.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    class EndPacket : CommandPacket
    {
        private const int CmdEnd = 3;

        protected override int CommandId => CmdEnd;
    }
}
