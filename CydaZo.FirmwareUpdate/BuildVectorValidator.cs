/*
 * Checks a firmware package's build vector before an update and reports each failure by throwing a
 * specific exception rather than returning a result. Only a non-empty path ending in .zip, in any
 * letter case, is examined; any other path returns without checks. The injected validator first
 * loads the file and then matches it against the device's update-mode product id and the requested
 * language, region and tune region. After that, the target version is tested against the downgrade
 * constraints and against the package's minimum updater version.
 */
using System;
using CytaDor.DeviceApis.FirmwareUpdate;
using CytaDor.DeviceApis.FirmwareUpdate.Facade;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation;
using CytaDor.DeviceApis.FirmwareUpdate.Preconditions;
using CytaDor.DeviceApis.ModelBase;
using CytaDor.DeviceApis.FwBuildVectorReader;
using Microsoft.Extensions.Logging;

namespace CydaZo.FirmwareUpdate
{
    /// <summary>
    /// Wraps an IFirmwareBuildVectorValidator and turns its status codes and the file's version
    /// data into exceptions.
    /// </summary>
    public class BuildVectorValidator : IBuildVectorValidator
    {
        private readonly ILogger logger;
        private readonly IFirmwareBuildVectorValidator buildVectorValidator;

        public BuildVectorValidator(ILogger logger, IFirmwareBuildVectorValidator buildVectorValidator)
        {
            this.logger = logger;
            this.buildVectorValidator = buildVectorValidator;
        }

        public void ValidateBuildVectorFile(
            FwVersionConstraints constraints, 
            string firmwareFile,
            IUpdateableDevice device, 
            int language, 
            int region, 
            int tuneRegion)
        {
            if (!string.IsNullOrEmpty(firmwareFile) && firmwareFile.EndsWith(".zip", StringComparison.InvariantCultureIgnoreCase))
            {
                // Load reports failure through the out status code; a non-null code skips Validate
                // and is thrown below.
                var bvFile = buildVectorValidator.Load(firmwareFile, out var preconditionStatusCode);

                if (preconditionStatusCode == null)
                {
                    // A zero or negative language, region or tune region becomes Option.None, so
                    // only positive values are passed on for matching.
                    preconditionStatusCode = buildVectorValidator.Validate(bvFile, new FirmwareBuildVectorConfiguration(
                        device.FirmwareUpdateModeProductId,
                        language > 0 ? Option.Some(new Language(language, "Unknown")) : Option.None<Language>(),
                        region > 0 ? Option.Some(new RegionId(region)) : Option.None<RegionId>(),
                        tuneRegion > 0 ? Option.Some(new RegionId(tuneRegion)) : Option.None<RegionId>()));
                }

                // validate build vector
                if (preconditionStatusCode != null)
                {
                    // Codes without a case of their own fall back to InvalidBuildVectorException.
                    throw preconditionStatusCode switch
                    {
                        PreconditionStatusCode.InvalidBuildVectorFile => new InvalidBuildVectorException(firmwareFile),
                        PreconditionStatusCode.ConfigRelationFileMismatch => new TargetMismatchException(device.FirmwareUpdateModeProductId),
                        PreconditionStatusCode.LanguageNotFound => new LanguageNotFoundInBuildVectorException(language),
                        PreconditionStatusCode.RegionNotFound => new RegionNotFoundInBuildVectorException(region),
                        PreconditionStatusCode.TuneRegionNotFound => new TuneRegionNotFoundInBuildVectorException(tuneRegion),
                        _ => new InvalidBuildVectorException(firmwareFile),
                    };
                }

                // Recovery devices skip the downgrade check entirely.
                if (!device.IsRecovery)
                {
                    // The conditions short-circuit in order, so the constraint lookup, which
                    // queries the device, runs only for a downgrade on a device with GN protocol
                    // support.
                    if (bvFile.MainVersion.IsDowngradeFrom(device.FirmwareVersion)
                        && device.HasGnProtocolSupport
                        && !device.IsFirmwareVersionAllowed(constraints, bvFile.MainVersion))
                    {
                        throw new DowngradeNotAllowedException("Downgrade not allowed for desired FW version");
                    }
                }
                if (bvFile.MinFwuAppVersionWindows != null
                    && bvFile.MinFwuAppVersionWindows.CompareTo(new Version(FirmwareUpdaterInfo.Version)) > 0)
                {
                    if (bvFile.MinFwuAppVersionWindows.CompareTo(new Version(999, 999, 999, 999)) == 0)
                    {
                        throw new FirmwareUpdateNotSupportedForDeviceException();
                    }
                    throw new FirmwareUpdateNotSupportedInThisVersionException(bvFile.MinFwuAppVersionWindows);
                }
            }
        }
    }
}
