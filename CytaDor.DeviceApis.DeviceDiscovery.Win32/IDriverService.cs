/*
 * Checks whether a driver installation is in progress, and waits for it to finish up to a time
 * limit.
 */
using System;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public interface IDriverService
    {
        bool IsDriverInstallationInProgress();
        void WaitForDriverInstallationToComplete(TimeSpan maxWait);
    }
}
