/*
 * A read-only list of region collections that can be filtered by type. It keeps the list it is
 * given without copying it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class RegionCollectionList : IReadOnlyList<RegionCollection>
    {
        private readonly IReadOnlyList<RegionCollection> regionCollections;

        public RegionCollectionList()
            : this(new RegionCollection[0])
        {
        }

        public RegionCollectionList(IReadOnlyList<RegionCollection> regionCollections)
        {
            this.regionCollections = regionCollections;
        }

        public IEnumerable<RegionCollection> GetRegionCollections(RegionCollectionType type) =>
            regionCollections.Where(r => r.Type == type);

        /// <summary>
        /// Uses only the first collection of the type: if that one has no regions the result is
        /// null even when a later one has some, and it is also null when no collection has the
        /// type.
        /// </summary>
        public Region GetDefaultRegion(RegionCollectionType type) =>
            regionCollections
                .Where(rc => rc.Type == type)
                .Select(rc => rc.GetDefaultRegion())
                .FirstOrDefault();

        public RegionCollection this[int index] => regionCollections[index];

        public int Count => regionCollections.Count;

        public IEnumerator<RegionCollection> GetEnumerator() => regionCollections.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
