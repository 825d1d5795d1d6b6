using System;

namespace CytaDor.DeviceApis.LanvaRen.DataTypes
{
    /// <summary>
    /// How a string is laid out in packet data.
    /// </summary>
    [Flags]
    public enum StringProperties
    {
        None = 0,

        /// <summary>
        /// The string ends with a null byte: reading stops at the first null, writing appends one.
        /// </summary>
        NullTerminated = 1,
        NULL_TERMINATED = NullTerminated,
        IncludesTrailingNullTermination = NullTerminated,
    }
}
