/*
 * Carries one chunk of file data as command 2, copying the first count bytes so later changes to
 * the caller's buffer leave the packet intact.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Packets
{
    class DataPacket : CommandPacket
    {
        private const int CmdData = 2;

        public DataPacket(byte[] buffer, int count)
        {
            data = new byte[count];
            Array.Copy(buffer, 0, data, 0, count);
        }

        protected override int CommandId => CmdData;
    }
}
