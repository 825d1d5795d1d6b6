/*
 * Default time WaitForDevice allows a device to become ready: 15 seconds.
 */
using System;

namespace CytaDor.DeviceApis.PanaCast
{
    public static class PanaCastHeuristics
    {
        public static readonly TimeSpan StartupTime = TimeSpan.FromSeconds(15);
    }
}
