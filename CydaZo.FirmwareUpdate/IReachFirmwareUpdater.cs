/*
 * Upgrades a ReachDevice asynchronously and returns an ExitCode. Because it is IDisposable, its
 * owner disposes it after use.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;
namespace CydaZo.FirmwareUpdate
{
    public interface IReachFirmwareUpdater : IDisposable
    {
        Task<ExitCode> PerformUpgradeAsync(ReachDevice device);
    }
}
