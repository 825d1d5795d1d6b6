/*
 * Thrown when more than one device matches the given identifiers.
 */
using System;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class AmbiguousDeviceIdentificationException : Exception
    {
        public AmbiguousDeviceIdentificationException() : base("Multiple devices match the provided device identifiers")
        {
        }
    }
}
