using System;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// Names the device that a hub added or removed.
    /// </summary>
    public class DeviceEventArgs<TDevice> : EventArgs
    {
        public DeviceEventArgs(TDevice device)
        {
            Device = device;
        }

        public TDevice Device { get; }
    }
}
