/*
 * Describes one region with its id, name, languages and the file that holds it.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public class Region
    {
        public Region(RegionId id, string name, IReadOnlyList<Language> languages, FirmwareFile fileInfo)
        {
            Id = id;
            Name = name;
            Languages = languages;
            FileInfo = fileInfo;
        }

        internal Region(RegionInfo info)
        {
            Id = new RegionId(info.Id);
            Name = info.Name;
            // Each tuple becomes a Language with Item1 as id and Item2 as name. ToArray copies
            // them, so later changes to the info's list do not reach this region.
            Languages = info.Languages.Select(l => new Language(new LanguageId(l.Item1), l.Item2)).ToArray();
            FileInfo = info.FileInfo;
        }

        public RegionId Id { get; }
        public string Name { get; }
        public IReadOnlyList<Language> Languages { get; }
        public FirmwareFile FileInfo { get; }
    }
}
