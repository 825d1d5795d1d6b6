/*
 * Subclass of ApplicationException that carries only a message and adds no state.
 */
using System;

namespace ValmeRen
{
    public class DeviceInvalidException : ApplicationException
    {
        public DeviceInvalidException(string message)
            : base(message)
        {
        }
    }
}
