using System;
using CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// Asks the Plug and Play manager whether device installations are still pending.
    /// </summary>
    public class DriverService : IDriverService
    {
        public bool IsDriverInstallationInProgress()
        {
            // A zero timeout only polls the current state.
            return Cfgmgr32.CMP_WaitNoPendingInstallEvents(0) == Cfgmgr32.WAIT_TIMEOUT;
        }

        public void WaitForDriverInstallationToComplete(TimeSpan maxWait)
        {
            Cfgmgr32.CMP_WaitNoPendingInstallEvents((int)Math.Max(0, maxWait.TotalMilliseconds));
        }
    }
}
