/*
 * Subclass of ApplicationException that carries only a message and adds no state.
 */
using System;

namespace ValmeRen
{
    public class DeviceRemovedException : ApplicationException
    {
        public DeviceRemovedException(string message)
            : base(message)
        {
        }
    }
}
