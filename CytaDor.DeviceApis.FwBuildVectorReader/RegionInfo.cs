/*
 * A mutable holder for one region as read, with each language as a pair of numeric id and name,
 * later turned into a Region.
 */
using System;
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    internal class RegionInfo
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<Tuple<int, string>> Languages { get; set; }
        public FirmwareFile FileInfo { get; set; }
    }
}
