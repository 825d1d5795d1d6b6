/*
 * Picks the Bluecore SQIF and CSPS partition files from a build vector, keeping only the requested
 * language when the vector has language-specific files. That same selection is used to add up file
 * sizes on disk and to choose the next file whose partition is not yet done. The partition count
 * looks at every firmware file, not only the selected ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOtaPartitionUpdater
{
    internal static class BuildVectorHelper
    {
        public static long GetTotalFwSize(FirmwareBuildVector buildVectorInfo, int languageCode)
        {
            // Sizes are read from the files on disk, so each Filename must exist; an empty
            // selection sums to 0.
            return FindFirmwareFiles(buildVectorInfo, languageCode)
                .Sum(ffi => new System.IO.FileInfo(ffi.Filename).Length);
        }

        public static int GetNumberOfPartitionsToUpdate(FirmwareBuildVector buildVectorInfo)
        {
            // Counts distinct partition numbers across all files; for example, partitions 1, 1 and
            // 2 give 2.
            return buildVectorInfo.FirmwareFiles.Where(file => file.Partition.HasValue)
                .Select(file => file.Partition.Value)
                .Distinct()
                .Count();
        }

        public static FirmwareFile GetNextPartitionFile(FirmwareBuildVector buildVectorInfo, int languageCode,
            int numberOfPartitionsToUpdate,
            List<int> completedPartitions)
        {
            // A zero count returns the first selected file whatever is completed; otherwise a file
            // without a partition counts as -1, and no match throws.
            return FindFirmwareFiles(buildVectorInfo, languageCode).FirstOrDefault(file =>
                       numberOfPartitionsToUpdate == 0 || !completedPartitions.Contains(file.Partition ?? -1)) ??
                   throw new PartitionFileNotFoundException();
        }

        private static IEnumerable<FirmwareFile> FindFirmwareFiles(FirmwareBuildVector buildVectorInfo,
            int languageCode)
        {
            // With language-specific files, a file without a language yields null, which never
            // equals languageCode, so it is excluded.
            return buildVectorInfo.FirmwareFiles.Where(file =>
                (file.ContentId == ContentID.SqifPartition || file.ContentId == ContentID.CspsPartition) &&
                file.Target.Id == TargetID.Bluecore &&
                (!buildVectorInfo.HasLanguageSpecificFirmwareFiles || file.Language?.Id.Value == languageCode));
        }
    }
}
