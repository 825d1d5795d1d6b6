/*
 * Signals that a requested update protocol is unsupported; it derives directly from Exception.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class UnknownFirmwareUpdateProtocolException : Exception
    {
        public UnknownFirmwareUpdateProtocolException() : base("The requested firmware update protocol is not supported")
        {
        }
    }
}
