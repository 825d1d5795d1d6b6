/*
 * Raised when a device does not offer the requested update protocol; it derives straight from
 * Exception, so catching FirmwareUpdatePreconditionException does not catch it.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Preconditions
{
    public class FirmwareUpdateProtocolException : Exception
    {
        public FirmwareUpdateProtocolException(string message) : base(message)
        {

        }
        public FirmwareUpdateProtocolException(FirmwareUpdateProtocolId protocol) : this($"Requested firmware update protocol {protocol} is not supported by the device")
        {
            
        }
    }
}
