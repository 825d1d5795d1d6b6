/*
 * Imports the cfgmgr32 call that waits until pending device install events finish, along with its
 * wait result codes.
 */
using System.Runtime.InteropServices;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.NativeMethods
{
    internal static class Cfgmgr32
    {
        internal const int WAIT_OBJECT_0 = 0;
        internal const int WAIT_TIMEOUT = 258;

        [DllImport("cfgmgr32.dll")]
        internal static extern int CMP_WaitNoPendingInstallEvents(int dwTimeout);
    }
}
