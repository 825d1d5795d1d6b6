/*
 * Carries the target, type and regions by id read for one region collection, which
 * RegionCollection turns into its public form.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    internal class RegionCollectionInfo
    {
        public TargetID TargetId { get; set; }
        public RegionCollectionType Type { get; set; }
        public Dictionary<int, RegionInfo> Regions { get; set; }
    }
}
