/*
 * Immutable holder for the optional language, region and tune-region IDs that BuildVectorValidator
 * passes along when it validates a firmware build vector. Empty() sets all three to None.
 */
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.ModelBase;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class BuildVectorConfiguration
    {
        public static BuildVectorConfiguration Empty()
        {
            return new BuildVectorConfiguration(Option<LanguageId>.None(), Option<RegionId>.None(),
                Option<RegionId>.None());
        }

        public BuildVectorConfiguration(Option<LanguageId> languageId, Option<RegionId> regionId,
            Option<RegionId> tuneRegionId)
        {
            LanguageId = languageId;
            RegionId = regionId;
            TuneRegionId = tuneRegionId;
        }

        public Option<LanguageId> LanguageId { get; }
        public Option<RegionId> RegionId { get; }
        public Option<RegionId> TuneRegionId { get; }
    }
}
