/*
 * Carries the `MatchingDevice` reported by a hub's `DeviceAdded` event to handlers such as
 * `DfuModeDeviceWaitHandle`.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    using System;

    public class MatchingDeviceEventArgs : EventArgs
    {
        public MatchingDeviceEventArgs(MatchingDevice device)
        {
            this.Device = device;
        }

        public MatchingDevice Device { get; }
    }
}
