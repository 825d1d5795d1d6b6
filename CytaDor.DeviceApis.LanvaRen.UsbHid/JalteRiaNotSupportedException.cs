using System;

namespace CytaDor.DeviceApis.LanvaRen.UsbHid
{
    /// <summary>
    /// Thrown when a target device does not support the HID driver.
    /// </summary>
    public class JalteRiaNotSupportedException : Exception
    {
        /// <inheritdoc />
        public JalteRiaNotSupportedException()
        {
        }
    }
}
