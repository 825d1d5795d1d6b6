/*
 * Blocks until the device with the given serial number finishes rebooting.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.PanaCast
{
    public interface IPanaCastRebootChecker : IDisposable
    {
        void WaitForRebootComplete(string serialNumber);
    }
}
