using System;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// The device went away while it was being used.
    /// </summary>
    public class DeviceDisconnectedException : Exception
    {
        public DeviceDisconnectedException() : base("The device is disconnected.")
        {
        }

        public DeviceDisconnectedException(string message, Exception innerException = null)
            : base(message, innerException)
        {
        }
    }
}
