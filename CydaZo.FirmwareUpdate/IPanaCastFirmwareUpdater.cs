/*
 * Upgrades a PanaCastDevice synchronously and returns the outcome as an ExitCode.
 */
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Devices;

namespace CydaZo.FirmwareUpdate
{
    public interface IPanaCastFirmwareUpdater
    {
        ExitCode PerformUpgrade(PanaCastDevice device);
    }
}
