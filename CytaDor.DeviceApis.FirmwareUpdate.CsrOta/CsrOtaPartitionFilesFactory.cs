/*
 * Builds the list of partition files to send to a CSR device over the air, taken from a firmware
 * build vector and limited to the local CSR target. The split-image path adds tunes pack files
 * when the language or the tunes pack version differs, then adds firmware files. The
 * combined-image path adds either one language pack or the firmware plus language files. A third
 * overload wraps a single given file. Public methods return a new list, filled by AddRange from
 * the lazy LINQ queries that the private helpers return.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;
using CytaDor.DeviceApis.FwBuildVectorReader;

namespace CytaDor.DeviceApis.FirmwareUpdate.CsrOta
{
    internal static class CsrOtaPartitionFilesFactory
    {
        /// <summary>
        /// Tunes pack files always come before firmware files in the result. Firmware is skipped in
        /// two cases: when skipSubtargetUpdateIfUpToDate and onlyLanguageHasChanged are both true,
        /// or when silent is true and tunes pack files were already added.
        /// </summary>
        public static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> CreatePartitionFilesForSplitImageDownload(
            FirmwareBuildVector buildVector,
            LanguageId targetLanguage,
            bool onlyLanguageHasChanged,
            bool skipSubtargetUpdateIfUpToDate,
            bool silent,
            LanguageId currentLanguage,
            FirmwareVersion currentTunesPackVersion)
        {
            var result = new List<CsrOtaPartitionUpdater.PartitionFile>();

            // Either condition is enough, so a language switch adds tunes pack files even when the
            // version matches. With the same language and the same version, no tunes pack files
            // are added.
            if (currentLanguage != targetLanguage ||
                IsTunesPackVersionUpdateRequired(buildVector, targetLanguage, currentTunesPackVersion))
            {
                result.AddRange(GetTunesPackPartitionFiles(buildVector, targetLanguage));
            }

            // Example: skip=true and onlyLanguageHasChanged=true skips firmware entirely. With
            // skip=false, firmware is still considered even if only the language changed.
            if (!skipSubtargetUpdateIfUpToDate || !onlyLanguageHasChanged)
            {
                // In silent mode, firmware is added only when the result is still empty, that is,
                // when no tunes pack file was selected above.
                if (!silent || result.Count() <= 0)
                {
                    result.AddRange(GetFirmwarePartitionFiles(buildVector));
                }
            }

            return result;
        }

        public static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> CreatePartitionFilesForDownload(
            FirmwareBuildVector buildVector,
            LanguageId targetLanguage,
            bool onlyLanguageHasChanged,
            bool skipSubtargetUpdateIfUpToDate)
        {
            var result = new List<CsrOtaPartitionUpdater.PartitionFile>();

            // All three conditions must hold to send only the target language pack. Otherwise
            // firmware and language content are both requested, with language filtering done by
            // GetPartitionFiles.
            if (skipSubtargetUpdateIfUpToDate && onlyLanguageHasChanged && buildVector.HasLanguagePack(targetLanguage))
            {
                result.AddRange(GetLanguagePackPartitionFiles(buildVector, targetLanguage));
            }
            else
            {
                result.AddRange(
                    GetPartitionFiles(
                        buildVector,
                        targetLanguage,
                        ContentID.FIRMWARE,
                        ContentID.LANGUAGES));
            }
            
            return result;
        }

        public static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> CreatePartitionFilesForDownload(
            string firmwareFile,
            FirmwareVersion firmwareFileVersion)
        {
            // A raw file path carries no language or partition, so both are passed as null.
            return new List<CsrOtaPartitionUpdater.PartitionFile>()
            {
                new CsrOtaPartitionUpdater.PartitionFile(
                    firmwareFile,
                    firmwareFileVersion,
                    null,
                    null
                )
            };
        }

        private static bool IsTunesPackVersionUpdateRequired(
            FirmwareBuildVector buildVector,
            LanguageId targetLanguage,
            FirmwareVersion currentTunesPackVersion)
        {
            // Compares against the version of the first tunes pack that matches the target
            // language on the local CSR target. Any inequality means the tunes pack must be
            // downloaded.
            return currentTunesPackVersion != 
                buildVector
                .GetTunePacks(TargetID.CSRLOCAL)
                .WithLanguage(targetLanguage)
                .FirstOrDefault()
                .Version;
        }

        private static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> GetPartitionFiles(
            FirmwareBuildVector buildVector,
            LanguageId languageCode,
            params ContentID[] contentIDs)
        {
            // When the build vector has no language-specific firmware files, every file of the
            // requested content IDs is kept. Otherwise only files whose language id equals
            // languageCode pass, and files without a Language yield null here.
            return buildVector
                .GetFiles(contentIDs)
                .WithTarget(TargetID.CSRLOCAL)
                .Where(file => !buildVector.HasLanguageSpecificFirmwareFiles || 
                               file.Language?.Id == languageCode)
                .Select(f =>
                    new CsrOtaPartitionUpdater.PartitionFile(
                        f.Filename,
                        f.Version,
                        f.Language?.Id,
                        f.Partition));
        }

        /// <summary>
        /// Firmware files are sent with a null language, even though their language is not filtered
        /// or checked here.
        /// </summary>
        private static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> GetFirmwarePartitionFiles(FirmwareBuildVector buildVector)
        {
            return buildVector
                .GetFiles(ContentID.FIRMWARE)
                .WithTarget(TargetID.CSRLOCAL)
                .Select(f =>
                    new CsrOtaPartitionUpdater.PartitionFile(
                        f.Filename,
                        f.Version,
                        null,
                        f.Partition));
        }

        private static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> GetLanguagePackPartitionFiles(
            FirmwareBuildVector buildVector,
            LanguageId languageCode)
        {
            // Language.Id is read without a null check, so every LANGUAGES file for the local CSR
            // target must have a Language set.
            return buildVector
                .GetFiles(ContentID.LANGUAGES)
                .WithTarget(TargetID.CSRLOCAL)
                .Where(file => file.Language.Id == languageCode)
                .Select(f =>
                    new CsrOtaPartitionUpdater.PartitionFile(
                        f.Filename,
                        f.Version,
                        f.Language.Id,
                        f.Partition));
        }

        private static IEnumerable<CsrOtaPartitionUpdater.PartitionFile> GetTunesPackPartitionFiles(
            FirmwareBuildVector buildVector,
            LanguageId languageCode)
        {
            // Same rule as the language pack query: each TUNESPACK file for the local CSR target
            // must carry a Language.
            return buildVector
                .GetFiles(ContentID.TUNESPACK)
                .WithTarget(TargetID.CSRLOCAL)
                .Where(file => file.Language.Id == languageCode)
                .Select(f =>
                    new CsrOtaPartitionUpdater.PartitionFile(
                        f.Filename,
                        f.Version,
                        f.Language.Id,
                        f.Partition));
        }
    }
}
