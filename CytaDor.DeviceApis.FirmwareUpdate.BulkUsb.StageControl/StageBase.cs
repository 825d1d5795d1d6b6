/*
 * Common base for update stages. It holds the logger and stage progress reporter given at
 * construction and leaves ExecuteAsync, one step of the update flow, to each subclass.
 */
using CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.ProgressReporting;
using Microsoft.Extensions.Logging;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.BulkUsb.StageControl
{
    internal abstract class StageBase : IStage
    {
        protected readonly ILogger logger;
        protected readonly IStageProgressReporter progressReporter;

        public StageBase(ILogger logger, IStageProgressReporter progressReporter)
        {
            this.logger = logger;
            this.progressReporter = progressReporter;
        }

        public abstract Task ExecuteAsync();
    }
}
