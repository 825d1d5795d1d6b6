/*
 * Filters FirmwareFile sequences by target, subtarget, language, region or partition, and tells
 * whether any file has a given content or target. Each filter is a deferred LINQ Where, so filters
 * chain and run only when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    public static class FirmwareFileEnumerableExtensions
    {
        public static IEnumerable<FirmwareFile> WithTarget(this IEnumerable<FirmwareFile> firmwareFiles, TargetID targetID) =>
            firmwareFiles.Where(file => file.Target.Id == targetID);

        public static IEnumerable<FirmwareFile> WithSubtarget(this IEnumerable<FirmwareFile> firmwareFiles, SubtargetID subtargetId) =>
            firmwareFiles.Where(file => file.Subtarget.Id == subtargetId);

        /// <summary>
        /// A file without a Language yields a null id here, and the LanguageId == operator matches
        /// that only when languageId is also null, so passing null selects files that have no
        /// language.
        /// </summary>
        public static IEnumerable<FirmwareFile> WithLanguage(this IEnumerable<FirmwareFile> firmwareFiles, LanguageId languageId) =>
            firmwareFiles.Where(file => (file.Language?.Id == languageId));

        public static IEnumerable<FirmwareFile> WithRegion(this IEnumerable<FirmwareFile> firmwareFiles, RegionId regionId) =>
            firmwareFiles.Where(file => file.RegionId == regionId);

        public static IEnumerable<FirmwareFile> WithRegionSet(this IEnumerable<FirmwareFile> firmwareFiles) =>
            firmwareFiles.Where(file => !(file.RegionId is null));

        public static IEnumerable<FirmwareFile> WithLanguageSet(this IEnumerable<FirmwareFile> firmwareFiles) =>
            firmwareFiles.Where(file => !(file.Language is null));

        public static IEnumerable<FirmwareFile> WithPartitionSet(this IEnumerable<FirmwareFile> firmwareFiles) =>
            firmwareFiles.Where(file => file.Partition.HasValue);

        /// <summary>
        /// The inner Any gets a lambda, so it binds to the LINQ overload and does not recurse into
        /// these methods.
        /// </summary>
        public static bool Any(this IEnumerable<FirmwareFile> firmwareFiles, ContentID contentID) =>
            firmwareFiles.Any(file => file.ContentId == contentID);

        public static bool Any(this IEnumerable<FirmwareFile> firmwareFiles, TargetID targetID) =>
            firmwareFiles.Any(file => file.Target.Id == targetID);

        /// <summary>
        /// Counts distinct partition numbers among files that have one; partitions 1, 1 and 2 plus
        /// a file with none give 2.
        /// </summary>
        public static int NumberOfPartitionsToUpdate(this IEnumerable<FirmwareFile> firmwareFiles) =>
            firmwareFiles.WithPartitionSet().Select(file => file.Partition.Value).Distinct().Count();
    }
}
