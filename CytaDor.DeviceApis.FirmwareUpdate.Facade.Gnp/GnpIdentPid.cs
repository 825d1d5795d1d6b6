/*
 * Reads a device's product id over GN protocol with a request to the given address that waits for
 * the response; the first two data bytes are combined, low byte first.
 */
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Gnp
{
    public static class GnpIdentPid
    {
        public static int Read(IGnProtocol gnProtocol, Address gnDestinationAddress)
        {
            var pidReq = GnpPacket.CreateReadPacket((Subcommand)IDENTSubcommand.PID, gnDestinationAddress);
            var pidResp = gnProtocol.SendGnProtocolPacketAndWaitForResponse(pidReq);
            // For example, Data[0]=0x1C and Data[1]=0x09 give 0x1C + 256*0x09 = 0x091C.
            var pid = pidResp.Data[0] + 256 * pidResp.Data[1];

            return pid;
        }
    }
}
