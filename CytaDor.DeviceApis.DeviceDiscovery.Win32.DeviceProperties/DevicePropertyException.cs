/*
 * Exceptions for device property lookups. The base type carries a native result code, or zero when
 * it is built from a message. The type-mismatch variant derives from it, so catching the base type
 * catches both.
 */
using System;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32.DeviceProperties
{
    public class DevicePropertyException : Exception
    {
        public DevicePropertyException(Int32 errorCode)
            : base($"Failed to retrieve device property information. Error code: {errorCode}")
        {
            ErrorCode = errorCode;
        }

        public DevicePropertyException(string message) : base(message)
        {
            // Zero marks failures that have no native result code.
            ErrorCode = 0;
        }

        public Int32 ErrorCode { get; }
    }

    public class DevicePropertyNotFoundException : Exception
    {
    }

    public class DevicePropertyTypeException : DevicePropertyException
    {
        public DevicePropertyTypeException(Type expectedType, Type actualType)
            : base($"The property was retrieved as a {expectedType.Name}, but it is of type {actualType.Name}")
        {
        }
    }
}
