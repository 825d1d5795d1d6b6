/*
 * Settings object whose only AutoMutex flag is on unless set to false.
 */
#nullable enable

namespace CytaDor.DeviceApis.LanvaRen
{
    public class GnpMutexOptions
    {
        public bool AutoMutex { get; set; } = true;
    }
}
