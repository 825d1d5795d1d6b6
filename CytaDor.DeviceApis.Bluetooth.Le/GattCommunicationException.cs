/*
 * Exception for GATT communication errors that carries only a message.
 */
using System;

namespace CytaDor.DeviceApis.Bluetooth.Le
{
    public class GattCommunicationException : Exception
    {
        public GattCommunicationException(string message)
            : base(message) { }
    }
}
