using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.QualcommHid
{
    /// <summary>
    /// Thrown when the device to update is not among the attached HID devices.
    /// </summary>
    public class NoConnectedDeviceException : Exception
    {
        public NoConnectedDeviceException(string message)
            : base(message)
        {
        }
    }
}
