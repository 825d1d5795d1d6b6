/*
 * Finds the `IFwuDevice` behind a matching device, either directly from an
 * `ITargetDeviceMatchingDevice` or through a `DeviceGroup`'s preferred member. It returns false
 * when there is none or the target is null.
 */
namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Matching
{
    public static class MatchingDeviceTargetDeviceExtensions
    {
        public static bool TryGetTargetDevice(this MatchingDevice matchingDevice, out IFwuDevice targetDevice)
        {
            if (matchingDevice is ITargetDeviceMatchingDevice m)
            {
                targetDevice = m.TargetDevice;
                return targetDevice != null;
            }
            
            // Only the preferred member is tried, so lower-ranked members that do hold a target
            // are never used. An empty group throws from `GetPreferredDevice`.
            if (matchingDevice is DeviceGroup grp)
            {
                if (grp.GetPreferredDevice() is ITargetDeviceMatchingDevice preferred)
                {
                    targetDevice = preferred.TargetDevice;
                    return targetDevice != null;
                }
            }

            targetDevice = null;
            return false;
        }
    }
}
