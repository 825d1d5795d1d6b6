/*
 * Treats a usage as defined only when both its page ID and its usage ID are non-zero.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.UsbHidDevices.Descriptors
{
    internal static class UsageExtensions
    {
        public static bool IsDefined(this Usage usage)
        {
            return usage.UsagePage.Id != 0 && usage.Id != 0;
        }
    }
}
