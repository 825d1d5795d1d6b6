/*
 * Subclass of ApplicationException that carries only a message and adds no state.
 */
using System;

namespace ValmeRen
{
    public class DeviceAccessDeniedException : ApplicationException
    {
        public DeviceAccessDeniedException(string message)
            : base(message)
        {
        }
    }
}
