namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public enum ErrorCode
    {
        Success = 0,

        /// <summary>
        /// Configuration manager calls return this code when the buffer is too small, and callers
        /// treat it that way.
        /// </summary>
        NotDosDisk = 26,

        /// <summary>
        ///     There are no more items.
        /// </summary>
        NoMoreItems = 259,

        /// <summary>
        ///     The parameter is incorrect.
        /// </summary>
        InvalidParameter = 87
    }
}
