using System;
using System.Collections.Concurrent;

namespace CytaDor.DeviceApis.DeviceAbstractions
{
    /// <summary>
    /// A device setup class GUID. One instance per GUID, so instances compare by reference.
    /// </summary>
    public class DeviceSetupClass
    {
        private static readonly ConcurrentDictionary<Guid, DeviceSetupClass> All =
            new ConcurrentDictionary<Guid, DeviceSetupClass>();

        public static readonly DeviceSetupClass Undefined = Get(Guid.Empty);

        private DeviceSetupClass(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }

        public static DeviceSetupClass Get(Guid id) => All.GetOrAdd(id, guid => new DeviceSetupClass(guid));

        public override string ToString() => Id.ToString("B");
    }
}
