/*
 * Groups the regions of one target and collection type, keyed by integer id for lookup.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class RegionCollection : IEnumerable<Region>
    {
        private readonly Dictionary<int, Region> regions;

        internal RegionCollection(RegionCollectionInfo info)
        {
            TargetId = info.TargetId;
            Type = info.Type;
            // Keys come from each RegionInfo's Id, not from the source dictionary's keys; two
            // entries with the same Id make ToDictionary throw.
            regions = info.Regions.Values.ToDictionary(r => r.Id, r => new Region(r));
        }

        /// <summary>
        /// Throws KeyNotFoundException for an id not present; ContainsRegion checks first.
        /// </summary>
        public Region GetRegion(RegionId regionId) =>
            regions[regionId.Value];

        public Region GetDefaultRegion()
        {
            if (!regions.Any())
            {
                return null;
            }

            // Returns the lowest id: for ids 4, 1 and 7 it returns region 1.
            return regions[regions.Keys.Min()];
        }

        public TargetID TargetId { get; }
        public RegionCollectionType Type { get; }
        public int Count => regions.Count;
        public bool ContainsRegion(int regionId) => regions.ContainsKey(regionId);

        public IEnumerator<Region> GetEnumerator() => regions.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
