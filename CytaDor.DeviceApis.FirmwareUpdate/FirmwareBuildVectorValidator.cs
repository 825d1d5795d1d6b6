/*
 * Turns a firmware zip into a build vector and checks it against a target configuration, reporting
 * problems as PreconditionStatusCode values instead of exceptions. Load reads the package and
 * Validate checks it, and each returns a null status when nothing is wrong. Validate checks the
 * DFU product id first, then language, then region and tune region. It stops at the first failing
 * check, which is thrown internally and mapped to its own code by the catch blocks.
 */
using System;
using System.Linq;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.ModelBase;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate
{
    public class FirmwareBuildVectorValidator : IFirmwareBuildVectorValidator
    {
        private readonly ILogger logger;

        public FirmwareBuildVectorValidator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// On failure, returns null and sets statusCode. A missing file gives FirmwareFileNotFound.
        /// A name without a .zip ending (any case), a null result from the reader, or any other
        /// error is logged and gives InvalidBuildVector.
        /// </summary>
        public FirmwareBuildVector Load(string zipFilename, out PreconditionStatusCode? statusCode)
        {
            FirmwareBuildVector buildVector = null;
            statusCode = null;

            try
            {
                // A null zipFilename throws here and also ends as InvalidBuildVector.
                if (zipFilename.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    throw new ArgumentException(zipFilename);
                }

                buildVector = BuildVectorReader.Load(zipFilename);
                if (buildVector == null)
                {
                    throw new Exception("Loading of build vector failed");
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                statusCode = PreconditionStatusCode.FirmwareFileNotFound;
            }
            catch (Exception e)
            {
                logger.LogError(e, "BuildVectorReader.Load exception.");

                statusCode = PreconditionStatusCode.InvalidBuildVector;
            }

            return buildVector;
        }

        /// <summary>
        /// Returns null when every check passes. Any exception other than the four mapped ones, for
        /// example from a null buildVector or configuration, is logged and reported as
        /// InvalidBuildVector.
        /// </summary>
        public PreconditionStatusCode? Validate(FirmwareBuildVector buildVector, FirmwareBuildVectorConfiguration buildVectorConfiguration)
        {
            PreconditionStatusCode? statusCode = null;

            try
            {
                if (buildVector.IsUsbPidSupported(buildVectorConfiguration.TargetDeviceDfuPid) == false)
                {
                    throw new TargetMismatchException(buildVectorConfiguration.TargetDeviceDfuPid);
                }

                Validate(buildVector, buildVectorConfiguration.Language);
                Validate(buildVector, buildVectorConfiguration.Region, buildVectorConfiguration.TuneRegion);
            }
            catch (TargetMismatchException)
            {
                statusCode = PreconditionStatusCode.TargetMismatch;
            }
            catch (LanguageNotFoundInBuildVectorException)
            {
                statusCode = PreconditionStatusCode.LanguageNotFoundInBuildVector;
            }
            catch (RegionNotFoundInBuildVectorException)
            {
                statusCode = PreconditionStatusCode.RegionNotFoundInBuildVector;
            }
            catch (TuneRegionNotFoundInBuildVectorException)
            {
                statusCode = PreconditionStatusCode.TuneRegionNotFoundInBuildVector;
            }
            catch (Exception e)
            {
                logger.LogError(e, "Build vector validation exception.");

                statusCode = PreconditionStatusCode.InvalidBuildVector;
            }

            return statusCode;
        }

        /// <summary>
        /// Skips the check when the vector has no language-specific files or no language is
        /// requested. Otherwise at least one AddOn file among the default, TuneData and TuneRegion
        /// content ids must carry the requested language.
        /// </summary>
        private void Validate(FirmwareBuildVector buildVector, Option<LanguageId> languageOption)
        {
            if (!buildVector.HasLanguageSpecificFirmwareFiles)
            {
                // The build vector does not depend on language, so no validation is required.
                return;
            }

            if (!languageOption.TryGet(out var language))
            {
                // No language requested.
                return;
            }

            var anyFirmwareWithMatchingLanguage = buildVector
                .GetFiles(default(ContentID), ContentID.TuneData, ContentID.TuneRegion)
                .WithTarget(TargetID.AddOn)
                .WithLanguage(language)
                .Any();

            if (!anyFirmwareWithMatchingLanguage)
            {
                throw new LanguageNotFoundInBuildVectorException(language);
            }
        }

        /// <summary>
        /// Region is checked only against TuneData files for the AOA target. Tune region must pass
        /// for TuneRegion files on both AOA and AddOn. Each check is skipped when its option is
        /// empty.
        /// </summary>
        private void Validate(FirmwareBuildVector buildVector, Option<RegionId> regionOption, Option<RegionId> tuneRegionOption)
        {
            if (!buildVector.HasRegionSpecificFirmwareFiles)
            {
                // The build vector does not depend on region, so no validation is required.
                return;
            }

            if (regionOption.TryGet(out var region) &&
                ValidateRegionSelection(buildVector, region, ContentID.TuneData, TargetID.AOA) == false)
            {
                throw new RegionNotFoundInBuildVectorException(region);
            }

            // The || short-circuits, so the AddOn check runs only after AOA has passed; both must
            // pass.
            if (tuneRegionOption.TryGet(out var tuneRegion) &&
                (ValidateRegionSelection(buildVector, tuneRegion, ContentID.TuneRegion, TargetID.AOA) == false ||
                ValidateRegionSelection(buildVector, tuneRegion, ContentID.TuneRegion, TargetID.AddOn) == false))
            {
                throw new TuneRegionNotFoundInBuildVectorException(tuneRegion);
            }
        }

        /// <summary>
        /// If WithRegionSet leaves no files of this content and target, the region is accepted
        /// without a match; otherwise some file must pass WithRegion for it. For example,
        /// region-set AOA TuneData files that all fail region 3 give false, while having no such
        /// files gives true for any region.
        /// </summary>
        private bool ValidateRegionSelection(FirmwareBuildVector buildVector, RegionId region, ContentID contentId, TargetID targetId)
        {
            var regionSetFiles = buildVector.GetFiles(contentId)
                .WithTarget(targetId)
                .WithRegionSet();

            if (!regionSetFiles.Any())
            {
                return true;
            }

            var anyFirmwareWithMatchingRegion = buildVector.GetFiles(contentId)
                .WithTarget(targetId)
                .WithRegion(region)
                .Any();

            return anyFirmwareWithMatchingRegion;
        }
    }
}
