/*
 * Runs a firmware upgrade on a matched device asynchronously and reports the outcome as an
 * ExitCode.
 */
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching;

namespace CydaZo.FirmwareUpdate
{
    public interface IFirmwareUpdaterProcess
    {
        Task<ExitCode> PerformUpgradeAsync(MatchingDevice device);
    }
}
