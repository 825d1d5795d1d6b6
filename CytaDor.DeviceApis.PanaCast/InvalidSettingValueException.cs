/*
 * Raised when a requested setting value is not among the values the setting allows; the message
 * names both the value and the setting ID.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public class InvalidSettingValueException : Exception
    {
        public InvalidSettingValueException(string id, int invalidValue)
            : base($"The value {invalidValue} is not valid for the setting with ID {id}")
        {
        }
    }
}
