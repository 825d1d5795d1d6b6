/*
 * Subclass of ApplicationException that carries only a message and adds no state.
 */
using System;

namespace ValmeRen
{
    public class DeviceNotLockedException : ApplicationException
    {
        public DeviceNotLockedException(string message)
            : base(message)
        {
        }
    }
}
