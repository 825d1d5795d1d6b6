/*
 * Exposes one fixed container GUID, named Invalid, to the rest of the assembly.
 */
using System;
using CytaDor.DeviceApis.DeviceAbstractions.Queries;

namespace CytaDor.DeviceApis.Bluetooth.Le.Discovery.Uwp
{
    internal static class ContainerId
    {
        public static readonly Guid Invalid = new Guid("00000000-0000-0000-ffff-ffffffffffff");
    }
}
