using System.Runtime.InteropServices;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    /// <summary>
    /// A failed Windows call, carrying its Win32 error code.
    /// </summary>
    public class Win32Exception : System.ComponentModel.Win32Exception
    {
        public Win32Exception(int errorCode) : base(errorCode)
        {
        }

        /// <summary>
        /// Reads the error code that the last P/Invoke call with SetLastError left behind.
        /// </summary>
        public static Win32Exception FromLastWin32Error()
        {
            return new Win32Exception(Marshal.GetLastWin32Error());
        }
    }
}
