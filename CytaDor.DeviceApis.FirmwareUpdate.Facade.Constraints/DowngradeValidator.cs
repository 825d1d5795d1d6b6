/*
 * Decides whether a device may take a given firmware version. IsFirmwareDowngradeAllowedAsync
 * first reads the device's lock state. It then reads the hardware and configuration ids and the
 * device type, and passes them with the USB product id to the constraints repository, which
 * returns the version intervals that apply. A version inside any returned interval is allowed.
 * When no interval matches, the answer depends on whether both ids are zero.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;
using Microsoft.Extensions.Logging;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public class DowngradeValidator : IDowngradeValidator
    {
        private readonly ILogger logger;
        private readonly IFwVersionConstraintsRepository fwVersionConstraintsRepository;

        public DowngradeValidator(ILogger logger, IFwVersionConstraintsRepository fwVersionConstraintsRepository)
        {
            this.logger = logger;
            this.fwVersionConstraintsRepository = fwVersionConstraintsRepository;
        }

        /// <summary>
        /// Returns false in three cases: the lock state cannot be read, the device is locked, or
        /// the version lies outside the matching intervals. An exception while reading the ids or
        /// the device type, or while querying the constraints, is logged, and control falls through
        /// to the final return of true.
        /// </summary>
        public async Task<bool> IsFirmwareDowngradeAllowedAsync(IGnpDevice device, FirmwareVersion version, ProductId productId)
        {
            string message;
            bool locked;
            try
            {
                locked = await device.IsLockedAsync(device.PrimaryGnpAddress);
            }
            catch (Exception e)
            {
                message = "IsFirmwareDowngradeAllowed: Exception reading the lock state: " + e.Message;
                logger.LogError(e, message);
                return false;
            }

            if (locked)
            {
                logger.LogDebug("The device is locked. Downgrade is not allowed.");
                return false;
            }

            try
            {
                FirmwareCompatibilityVersion firmwareCompatibility = await GetFirmwareCompatibilityVersion(device);
                message = $"IsFirmwareDowngradeAllowed returned HW ID: {firmwareCompatibility.HardwareVersion} and CFG ID: {firmwareCompatibility.ConfigurationVersion}";
                logger.LogDebug(message);

                var deviceType = await device.GetDeviceTypeAsync(device.PrimaryGnpAddress);
                message = $"IsFirmwareDowngradeAllowed returned majorType: {deviceType.Group} and identifier: {deviceType.Identifier}";
                logger.LogDebug(message);

                if (!IsFwVersionAllowed(version, productId, deviceType, firmwareCompatibility))
                {
                    message = $"IsFirmwareDowngradeAllowed returns false for {productId}, FW ver: {version}";
                    logger.LogDebug(message);
                    return false;
                }
            }
            catch (Exception e)
            {
                message = "IsFirmwareDowngradeAllowed: Exception reading GNP_IDENT_VERSION_REQ: " + e.Message;
                logger.LogError(e, message);
            }

            message = $"IsFirmwareDowngradeAllowed returns true for {productId}, FW ver: {version}";
            logger.LogDebug(message);
            return true;
        }

        /// <summary>
        /// When at least one interval matches, the version must lie in one of them. When none
        /// matches, the result is not automatically a denial: hardware id 0 with configuration id 0
        /// yields true, while hardware id 2 with configuration id 1 yields false.
        /// </summary>
        private bool IsFwVersionAllowed(FirmwareVersion fwVersion, ProductId usbProductId, DeviceType deviceType, FirmwareCompatibilityVersion firmwareCompatibility)
        {
            var allowedFirmwareVersionIntervals = fwVersionConstraintsRepository.GetAllowedFirmwareVersionIntervals(
                usbProductId, deviceType, firmwareCompatibility);

            if (allowedFirmwareVersionIntervals.Any())
            {
                return allowedFirmwareVersionIntervals.Any(
                    firmwareInterval => firmwareInterval.Includes(fwVersion));
            }

            return firmwareCompatibility.CompatibleWithAllPreviousVersions;
        }

        /// <summary>
        /// Copies the two ids from the device's version requirement into the type that the
        /// repository matches on.
        /// </summary>
        private static async Task<FirmwareCompatibilityVersion> GetFirmwareCompatibilityVersion(IGnpDevice device)
        {
            var versionRequirement = await device.GetVersionRequirementAsync();
            return new FirmwareCompatibilityVersion(versionRequirement.HardwareVersion, versionRequirement.ConfigurationVersion);
        }
    }
}
