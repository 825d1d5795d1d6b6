/*
 * Builds device containers from the instances in SetupAPI info sets opened by an
 * IDeviceInstanceSearcher. Each method opens a set, reads its lazily enumerated instances and
 * materializes the result with ToArray inside the using block, because disposing the set destroys
 * its handle. Instances are matched or grouped by the container id read from each one's
 * properties. DeviceContainer.For then turns each group into a container whose roots are the
 * topmost same-container ancestors.
 */
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.DeviceDiscovery.Win32
{
    public class DeviceContainerSearcher : IDeviceContainerSearcher
    {
        private readonly IDeviceInstanceSearcher instanceSearcher;

        public DeviceContainerSearcher(IDeviceInstanceSearcher instanceSearcher)
        {
            this.instanceSearcher = instanceSearcher;
        }

        public Option<DeviceContainer> Find(DeviceContainerId containerId, DeviceEnumerator enumerator)
        {
            using (DeviceInfoSet infoSet = instanceSearcher.FindAll(enumerator))
            {
                // When no instance matches, For gets an empty array and returns None.
                return DeviceContainer.For(
                    infoSet.GetInstancesInSet()
                        .Where(instance => instance.GetContainerId() == containerId)
                        .ToArray()
                );
            }
        }

        public IReadOnlyList<DeviceContainer> FindAll(DeviceEnumerator enumerator)
        {
            using (DeviceInfoSet infoSet = instanceSearcher.FindAll(enumerator))
            {
                // Groups with the Invalid id (no container property) or the System
                // pseudo-container are dropped. Every remaining group is non-empty, so For returns
                // Some for each of them.
                return Option<DeviceContainer>.GetAllSome(
                        infoSet.GetInstancesInSet()
                            .GroupBy(i => i.GetContainerId())
                            .Where(g => g.Key != DeviceContainerId.System && g.Key != DeviceContainerId.Invalid)
                            .Select(g => DeviceContainer.For(g.ToArray())))
                    .ToArray();
            }
        }

        public IReadOnlyList<DeviceContainer> FindAll(DeviceInterfaceClass interfaceClass)
        {
            using (DeviceInfoSet infoSet = instanceSearcher.FindAll(interfaceClass))
            {
                return Option<DeviceContainer>.GetAllSome(
                        infoSet.GetInstancesInSet()
                            .GroupBy(i => i.GetContainerId())
                            .Where(g => g.Key != DeviceContainerId.System && g.Key != DeviceContainerId.Invalid)
                            .Select(g => DeviceContainer.For(g.ToArray())))
                    .ToArray();
            }
        }
    }
}
