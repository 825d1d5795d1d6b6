using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// A snapshot of the devices a hub knows.
    /// </summary>
    public class DeviceCollection<TDevice, TId> : IReadOnlyCollection<TDevice>
        where TDevice : Device<TId>
        where TId : IDeviceId
    {
        private readonly IReadOnlyCollection<TDevice> devices;

        public DeviceCollection(IEnumerable<TDevice> devices)
        {
            // Copied, so later changes to the hub do not show through.
            this.devices = devices.ToArray();
        }

        public int Count => devices.Count;

        public IEnumerator<TDevice> GetEnumerator() => devices.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
