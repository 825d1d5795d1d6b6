/*
 * Abstract base that lets callers catch all firmware update errors together; it carries only a
 * message.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade
{
    public abstract class FirmwareUpdateException : Exception
    {
        protected FirmwareUpdateException(string message) : base(message)
        {
        }
    }
}
