/*
 * Signals that the device reported itself busy, which aborts the update.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.GnpFile.Tasks
{
    internal class DeviceBusyException : Exception
    {
        public DeviceBusyException() : base("Device is busy streaming audio or video") { }
    }
}
