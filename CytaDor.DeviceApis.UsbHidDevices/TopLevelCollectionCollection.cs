/*
 * Holds a fixed set of top-level collections and applies operations to all of them, or picks them
 * by main usage page or by report usage. The constructor copies the input into an array, so a lazy
 * source is enumerated once and later changes to it are not seen. Opening, closing and disposing
 * run on each member in order.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.UsbHidDevices.Descriptors;

namespace CytaDor.DeviceApis.UsbHidDevices
{
    public sealed class TopLevelCollectionCollection : ITopLevelCollectionCollection
    {
        private readonly IReadOnlyCollection<ITopLevelCollection> topLevelCollections;

        public TopLevelCollectionCollection(IEnumerable<ITopLevelCollection> topLevelCollections)
        {
            this.topLevelCollections = topLevelCollections.ToArray();
        }

        public IEnumerator<ITopLevelCollection> GetEnumerator()
        {
            return topLevelCollections.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void OpenAll()
        {
            foreach (var topLevelCollection in topLevelCollections)
            {
                topLevelCollection.Open();
            }
        }

        public void CloseAll()
        {
            foreach (var topLevelCollection in topLevelCollections)
            {
                topLevelCollection.Close();
            }
        }

        public bool Contains(UsagePage usagePage)
        {
            // Matches on the collection's main usage page; several collections may share one, and
            // the lookups below take the first in construction order.
            return topLevelCollections.Any(x => x.MainUsagePage == usagePage);
        }

        public ITopLevelCollection TryGetFirst(UsagePage usagePage)
        {
            return topLevelCollections.FirstOrDefault(x => x.MainUsagePage == usagePage);
        }

        public ITopLevelCollection GetFirst(UsagePage usagePage)
        {
            // Same as TryGetFirst but throws TopLevelCollectionNotFoundException instead of
            // returning null.
            return TryGetFirst(usagePage) ?? throw new TopLevelCollectionNotFoundException(usagePage);
        }

        public IEnumerable<ITopLevelCollection> WithUsage(ReportType reportType, Usage usage)
        {
            // Lazy: a collection is yielded when its descriptor has at least one report of the
            // given type that contains the usage.
            foreach (var topLevelCollection in topLevelCollections)
            {
                if (topLevelCollection.GetDescriptor().GetReports(reportType).GetReportsWithUsage(usage).Any())
                {
                    yield return topLevelCollection;
                }
            }
        }

        public void Dispose()
        {
            foreach (var topLevelCollection in topLevelCollections)
            {
                topLevelCollection.Dispose();
            }
        }
    }
}
