/*
 * Single-method contract whose implementations transfer firmware asynchronously.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IFirmwareTransferer
    {
        Task TransferFirmwareAsync();
    }
}
