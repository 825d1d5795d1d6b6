/*
 * Single-method contract whose implementations start an update asynchronously.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public interface IDeferrableStarter
    {
        Task StartUpdateDeferredAsync();
    }
}
