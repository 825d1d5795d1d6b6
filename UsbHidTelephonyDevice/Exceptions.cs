/*
 * Exceptions thrown by device methods when the device lock is not held or the device has been
 * removed.
 */
namespace UsbHidTelephonyDevice
{
    using System;
    
    public class DeviceNotLockedException : ApplicationException
    {
        public DeviceNotLockedException(string message) : base(message) {}
    }

    public class DeviceRemovedException : ApplicationException
    {
        public DeviceRemovedException(string message) : base(message) {}
    }
}
