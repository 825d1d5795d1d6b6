using System;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// No attached device fits the search.
    /// </summary>
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException() : base("The device was not found.")
        {
        }
    }
}
