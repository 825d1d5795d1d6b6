/*
 * Subclass of ApplicationException that carries only a message and adds no state.
 */
using System;

namespace ValmeRen
{
    public class DeviceBusyException : ApplicationException
    {
        public DeviceBusyException(string message)
            : base(message)
        {
        }
    }
}
