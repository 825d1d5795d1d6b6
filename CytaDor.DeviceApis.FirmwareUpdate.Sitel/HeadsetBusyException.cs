/*
 * Exception holding only the message given to its constructor.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Sitel
{
    public class HeadsetBusyException : Exception
    {
        public HeadsetBusyException(string message): base(message) {}
    }
}
