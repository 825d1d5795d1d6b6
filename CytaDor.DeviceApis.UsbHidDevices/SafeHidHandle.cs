using Microsoft.Win32.SafeHandles;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// A file handle on a HID collection that is closed with kernel32 CloseHandle.
    /// </summary>
    internal sealed class SafeHidHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
        private SafeHidHandle()
            : base(true)
        {
        }

        protected override bool ReleaseHandle()
        {
            return NativeMethods.CloseHandle(handle);
        }
    }
}
