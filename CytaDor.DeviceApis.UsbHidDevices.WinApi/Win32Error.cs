/*
 * Holds the Win32 error code constant for a file that was not found.
 */
namespace CytaDor.DeviceApis.UsbHidDevices.WinApi
{
    internal static class Win32Error
    {
        public const int FILE_NOT_FOUND = 2;
    }
}
