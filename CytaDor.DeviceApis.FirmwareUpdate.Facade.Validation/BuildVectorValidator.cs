/*
 * Checks a firmware file before an update and throws if the file must not be used on the device. A
 * null or empty name, or a name ending in .dfu or .img, skips every check. Any other file is
 * loaded as a build vector and validated against the device's update-mode product ID and the
 * configured language and regions. It is then checked for a disallowed downgrade and compared with
 * the minimum updater version it requires. Each failure maps to its own exception, and the checks
 * run in this order, so an earlier failure hides any later one.
 */
using System;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints;
using CytaDor.DeviceApis.FwBuildVectorReader;
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Validation
{
    public class BuildVectorValidator : IBuildVectorValidator
    {
        private readonly IFirmwareBuildVectorValidator buildVectorValidator;
        private readonly IFirmwareConstraintsService constraintsService;

        public BuildVectorValidator(ILogger logger, IFirmwareBuildVectorValidator buildVectorValidator,
            IFirmwareConstraintsService constraintsService)
        {
            this.buildVectorValidator = buildVectorValidator;
            this.constraintsService = constraintsService;
        }

        public async Task ValidateBuildVectorFileAsync(string firmwareFile, IFwuDevice device,
            BuildVectorConfiguration configuration)
        {
            // The extension test ignores case, so "FW.DFU" is also skipped.
            if (string.IsNullOrEmpty(firmwareFile) ||
                firmwareFile.EndsWith(".dfu", StringComparison.InvariantCultureIgnoreCase) ||
                firmwareFile.EndsWith(".img", StringComparison.InvariantCultureIgnoreCase))
            {
                return;
            }
            PreconditionStatusCode? preconditionStatusCode;
            // A non-null status from Load means the file could not be loaded; Validate is then
            // skipped and that status is thrown.
            var fwFile = buildVectorValidator.Load(firmwareFile, out preconditionStatusCode);
            if (preconditionStatusCode == null)
            {
                var buildVectorConfiguration = new FirmwareBuildVectorConfiguration(
                    device.FirmwareUpdateModeProductId, 
                    configuration.LanguageId,
                    configuration.RegionId, 
                    configuration.TuneRegionId);
                preconditionStatusCode = buildVectorValidator.Validate(fwFile, buildVectorConfiguration);
            }

            if (preconditionStatusCode != null)
            {
                throw new PreconditionNotSatisfiedException(preconditionStatusCode.Value);
            }

            // This runs only after build-vector validation has passed.
            await CheckForInvalidDowngrade(device, fwFile);

            if (fwFile.MinFwuAppVersionWindows != null &&
                fwFile.MinFwuAppVersionWindows.CompareTo(new Version(FirmwareUpdaterInfo.Version)) > 0)
            {
                if (fwFile.MinFwuAppVersionWindows.CompareTo(new Version(999, 999, 999, 999)) == 0)
                {
                    throw new FirmwareUpdateNotSupportedForDeviceException();
                }

                throw new FirmwareUpdateNotSupportedInThisVersionException(fwFile.MinFwuAppVersionWindows);
            }
        }

        private async Task CheckForInvalidDowngrade(IFwuDevice device, FirmwareBuildVector buildVectorInfo)
        {
            // Only devices that expose IFwuGnpDevice have a readable installed version; every
            // other device skips the downgrade check.
            var gnpDevice = device as IFwuGnpDevice;
            if (gnpDevice == null)
            {
                return;
            }
            var desiredFwVersion = buildVectorInfo.MainVersion;
            var productInstalledFwVersion = await gnpDevice.GetFirmwareVersionAsync();
            // Because && short-circuits, constraints are loaded only when the new version really
            // is a downgrade.
            if (desiredFwVersion.IsDowngradeFrom(productInstalledFwVersion) &&
                !await IsDowngradeAllowed(buildVectorInfo, gnpDevice))
            {
                throw new DowngradeNotAllowedException("Downgrade not allowed for desired FW version");
            }
        }

        private async Task<bool> IsDowngradeAllowed(FirmwareBuildVector buildVectorInfo, IFwuGnpDevice gnpDevice)
        {
            // The constraints are loaded fresh on every call and are not cached.
            var constraints = constraintsService.LoadConstraints();
            return await constraints.IsFirmwareDowngradeAllowedAsync(gnpDevice, buildVectorInfo.MainVersion, gnpDevice.ProductId);
        }
    }
}
