/*
 * Adds an extra STATUS subcommand, FWU_PROGRESS with id 39, which GnpFwuProgressReporter
 * subscribes to. The private constructor keeps this static field the only instance.
 */
using CytaDor.DeviceApis.LanvaRen;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.Gnp
{
    public class STATUSSubcommandEx : Subcommand
    {
        private STATUSSubcommandEx(Command command, int id, string name, PacketType[] supportedAttributes)
            : base(command, id, name, supportedAttributes)
        {
        }

        public static readonly Subcommand FWU_PROGRESS = new STATUSSubcommandEx(Command.STATUS, 39, "FWU_PROGRESS", new PacketType[]
        {
            default(PacketType)
        });
    }
}
