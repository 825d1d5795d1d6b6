/*
 * Exception that carries only a message, thrown when a GATT operation reports a non-success
 * status.
 */
using System;

namespace CytaDor.DeviceApis.LanvaRen.Bluetooth.Le.Uwp
{
    public class GattCommunicationException : Exception
    {
        public GattCommunicationException(string message) : base(message) { }
    }
}
