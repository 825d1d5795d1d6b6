/*
 * Renders a sequence of DeviceInfo entries into one output string.
 */
using System.Collections.Generic;

namespace CydaZo.Output
{
    public interface IDeviceInfoFormatter
    {
        string Format(IEnumerable<DeviceInfo> devices);
    }
}
