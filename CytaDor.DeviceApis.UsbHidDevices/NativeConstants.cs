namespace CytaDor.DeviceApis.UsbHidDevices
{
    /// <summary>
    /// Status and error codes returned by the Windows HID and file APIs.
    /// </summary>
    internal static class NativeConstants
    {
        /// <summary>
        /// NTSTATUS returned by the HidP_* functions on success.
        /// </summary>
        public const int HIDP_STATUS_SUCCESS = 0x00110000;

        public const int ERROR_FILE_NOT_FOUND = 2;
        public const int ERROR_OPERATION_ABORTED = 995;
        public const int ERROR_IO_PENDING = 997;
        public const int WAIT_TIMEOUT = 258;
    }
}
