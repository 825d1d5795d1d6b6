namespace CytaDor.DeviceApis.UsbHidDevices.WinApi
{
    /// <summary>
    /// Provides a HRESULT (a 32Bit-Value consisting out of a Severity-,Facility- and Error-Code) which can be used by functions.
    /// </summary>
    internal static class HResult
    {
        /// <summary>
        /// HRESULTs built from Win32 error codes, with severity bit set and facility 7.
        /// </summary>
        public const int NoSuchDevice = unchecked((int)0x800701B1);

        public const int InvalidFunction = unchecked((int)0x80070001);

        public const int DeviceDisconnected = unchecked((int)0x8007048F);
    }
}
