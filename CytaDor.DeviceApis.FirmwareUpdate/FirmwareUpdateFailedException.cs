/*
 * Exception for a failed update step; IPacketWaitHandleExtensions.Wait builds one from its message
 * as the default timeout error.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class FirmwareUpdateFailedException : Exception
    {
        public FirmwareUpdateFailedException(string message) : base(message)
        {
        }

        public FirmwareUpdateFailedException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
