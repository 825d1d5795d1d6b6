/*
 * Declares one parameterless awaitable operation that implementations provide as a stage.
 */
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal interface IStage
    {
        Task ExecuteAsync();
    }
}
