/*
 * Decides whether a target firmware version may be installed on a device, using two sources: a
 * constraints XML document and minimum versions fixed in code per USB product id.
 * IsFirmwareDowngradeAllowed reads the device's hardware and configuration versions and its
 * product type through the device API, then requires both the XML check and the fixed-minimum
 * check to pass. The XML check matches constraint elements by their parent's usbProductId and
 * productTypeId attributes and by their own hw_id and cfg_id attributes. It accepts a version that
 * lies inside any matching inclusive min–max range. A separate static method reports whether a
 * device's current firmware is below a fixed minimum for a few product ids.
 */
using CytaDor.DeviceApis.LanvaRen;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    /// <summary>
    /// Class to read constraints that applies for firmware version if using GNP device.
    /// </summary>
    public class FwVersionConstraints
    {
        /// <summary>
        /// USB product ids and product type ids compared against the ids read from the device; the
        /// XML lookup formats USB product ids as four uppercase hex digits.
        /// </summary>
        private const int BIZ_2400_DUO_PID = 0x91C;
        private const int BIZ_2400_DUO_MS_PID = 0x90A;
        private const int LINK_220_PID = 0x90E;
        private const int LINK_280_PID = 0x910;
        private const int STEALTH_PID = 0x963;
        private const int EVOLVE_20_DUO_MS = 0x300;
        private const int EVOLVE_20_DUO = 0x301;
        private const int EVOLVE_20_MONO_MS = 0x302;
        private const int EVOLVE_20_MONO = 0x303;
        private const int EVOLVE_20_SE_DELL_UC_150 = 0xA50C;
        private const int EVOLVE_20_SE_HP_UC = 0xA600;
        private const int EVOLVE_20_SE_VALBELIA_UC2000 = 0xA710;
        private const int EVRITRA_VOIP_WIRED_HS = 0xA810;
        private const int EVOLVE_20_SE_MONO_PRODUCT_TYPE_ID = 0x14A;
        private const int EVOLVE_20_SE_DUO_PRODUCT_TYPE_ID = 0x14B;
        private const int EVOLVE_30_II_DELL_UC_350 = 0xA509;
        private const int EVOLVE2_30_WFH = 0xE35;
        private const int ELDERIX_ENGAGE_50_HS_UC = 0xAE51;
        private const int ELDERIX_ENGAGE_50_HS_AND_CTRL_MS = 0xAE52;
        private const int ELDERIX_ENGAGE_50_HS_AND_CTRL_UC = 0xAE50;
        private const int ELDERIX_ENGAGE_65_HID = 0xAE60;
        private const int ELDERIX_ENGAGE_65_MONO = 0xAE63;
        private const int ELDERIX_ENGAGE_65_STEREO = 0xAE62;
        private const int ELDERIX_EVOLVE2_40_STEREO_UC = 0xAE40;
        private const int STAPLES_ENGAGE_75_HID = 0xA700;
        private const int STAPLES_ENGAGE_75_STEREO = 0xA701;
        private const int STAPLES_ENGAGE_75_STEREO_MS = 0xA702;
        private const int STAPLES_ENGAGE_75_MONO = 0xA703;
        private const int STAPLES_ENGAGE_75_MONO_MS = 0xA704;
        private const int STAPLES_ENGAGE_75_CONVERTIBLE = 0xA705;
        private const int STAPLES_ENGAGE_75_CONVERTIBLE_MS = 0xA706;

        private readonly ILogger logger;
        /// <summary>
        /// Each constraint element sits under a parent that carries usbProductId and optionally
        /// productTypeId, and it holds hw_id and cfg_id attributes plus minFwVersion and
        /// maxFwVersion child elements.
        /// </summary>
        private readonly XDocument constraintsXmlDoc;

        public FwVersionConstraints(ILogger logger, XDocument constraintsXmlDoc)
        {
            this.logger = logger;
            this.constraintsXmlDoc = constraintsXmlDoc;
        }

        /// <summary>
        /// Returns true only for the listed product ids when the current version is below their
        /// fixed minimum; any other pid returns false. For example, LINK_220_PID with version
        /// 1.29.5 compares below 1.30.0 and gives true, while 1.30.0 itself gives false.
        /// </summary>
        public static bool IsCurrentFwVersionBelowRequiredMinimumForUpdate(int pid, Version version)
        {
            bool result = false;

            switch (pid)
            {
                case BIZ_2400_DUO_PID:
                case BIZ_2400_DUO_MS_PID:
                    Version version2023GaMin = new Version(1, 30, 2);
                    result = version.CompareTo(version2023GaMin) < 0;
                    break;
                case LINK_220_PID:
                case LINK_280_PID:
                    Version version2024GaMin = new Version(1, 30, 0);
                    result = version.CompareTo(version2024GaMin) < 0;
                    break;
                case STEALTH_PID:
                    Version version2425GaMin = new Version(2, 0, 0);
                    result = version.CompareTo(version2425GaMin) < 0;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checks the new firmware version against the constraints document
        /// and the hardcoded product limits; hw_id is the hardware version and cfg_id the configuration version.
        /// </summary>
        public bool IsFirmwareDowngradeAllowed(IDevice device, FirmwareVersion version, int usbProductId, bool otaUpdate)
        {
            Version fwVersion = version.Version;
            try
            {
                // OTA updates read the version requirement from the HS1 address, and other updates
                // use the primary GNP address. The device type below is read from the primary
                // address in both cases.
                var destAddress = otaUpdate ? Address.HS1 : device.PrimaryGnpAddress;
                var versionReq = device.GetVersionRequirement(destAddress);
                var hwId = versionReq.HardwareVersion;
                var cfgId = versionReq.ConfigurationVersion;

                logger.LogDebug($"IsFirmwareDowngradeAllowed returned HW ID: {hwId} and CFG ID: {cfgId}");
                device.GetDeviceType(out int majorType, out int identifier, (int) device.PrimaryGnpAddress);
                // Combines the two values into one id: majorType 2 and identifier 5 give 2*256+5 =
                // 517 (0x205).
                var productTypeId = (majorType * 256) + identifier;
                logger.LogDebug($"IsFirmwareDowngradeAllowed returned majorType: {majorType} and identifier: {identifier}");

                // A combined id of 0 is treated as no product type, which widens the XML lookup to
                // constraints with any productTypeId.
                int? productType = null;
                if (productTypeId != 0)
                {
                    productType = productTypeId;
                }

                // XML constraints are checked first and the fixed minimums second; if either
                // fails, the method returns false.
                if (!IsFwVersionAllowed(fwVersion, usbProductId, productType, hwId, cfgId))
                {
                    logger.LogDebug($"IsFirmwareDowngradeAllowed returns false for {device.Name}, FW ver: {fwVersion}");
                    return false;
                }

                if (!IsFwVersionAllowed(fwVersion, usbProductId, productType))
                {
                    logger.LogDebug($"IsFirmwareDowngradeAllowed returns false for {device.Name}, FW ver: {fwVersion}");
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and execution continues to the true result below.
                logger.LogError(ex, $"IsFirmwareDowngradeAllowed: Exception reading GNP_IDENT_VERSION_REQ: " + ex.Message);
            }

            logger.LogDebug($"IsFirmwareDowngradeAllowed returns true for {device.Name}, FW ver: {fwVersion}");

            return true;
        }

        /// <summary>
        /// Applies fixed per-product minimums with no upper bound; a USB product id not listed
        /// below passes.
        /// </summary>
        private bool IsFwVersionAllowed(Version newFwVersion, int usbProductId, int? productType)
        {
            switch (usbProductId)
            {
                // Evolve 20 SE / 30 Force
                case EVOLVE_20_DUO_MS:
                case EVOLVE_20_DUO:
                case EVOLVE_20_MONO_MS:
                case EVOLVE_20_MONO:
                    // For the Evolve 20 USB ids, the 3.2.0 minimum applies only when the device
                    // reports one of the two SE product type ids; other or missing product types
                    // pass.
                    if (productType.HasValue)
                    {
                        switch (productType.Value)
                        {
                            case EVOLVE_20_SE_MONO_PRODUCT_TYPE_ID:
                            case EVOLVE_20_SE_DUO_PRODUCT_TYPE_ID:
                                if (newFwVersion.CompareTo(new Version(3, 2, 0)) < 0)
                                {
                                    return false;
                                }

                                break;
                        }
                    }

                    break;

                // UC300/150 headsets
                case EVOLVE_20_SE_DELL_UC_150:
                // UC (PERKIN 2) headsets
                case EVOLVE_20_SE_HP_UC:
                    // For these two ids, 3.3.9 is rejected and 3.4.0 is accepted.
                    if (newFwVersion.CompareTo(new Version(3, 4, 0)) < 0)
                    {
                        return false;
                    }

                    break;

                // UC2000 1.8 headset
                case EVOLVE_20_SE_VALBELIA_UC2000:
                    if (newFwVersion.CompareTo(new Version(3, 7, 0)) < 0)
                    {
                        return false;
                    }

                    break;
                // VoIP wired HS
                case EVRITRA_VOIP_WIRED_HS:
                    if (newFwVersion.CompareTo(new Version(2, 11, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                // UC350 headsets
                case EVOLVE_30_II_DELL_UC_350:
                    if (newFwVersion.CompareTo(new Version(2, 4, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                // Evolve2 30 WFH
                case EVOLVE2_30_WFH:
                    if (newFwVersion.CompareTo(new Version(1, 5, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                // Engage 50 headsets
                case ELDERIX_ENGAGE_50_HS_UC:
                case ELDERIX_ENGAGE_50_HS_AND_CTRL_MS:
                case ELDERIX_ENGAGE_50_HS_AND_CTRL_UC:
                    if (newFwVersion.CompareTo(new Version(2, 6, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case ELDERIX_ENGAGE_65_HID:
                case ELDERIX_ENGAGE_65_MONO:
                case ELDERIX_ENGAGE_65_STEREO:
                    if (newFwVersion.CompareTo(new Version(4, 4, 1)) < 0)
                    {
                        return false;
                    }
                    break;
                case ELDERIX_EVOLVE2_40_STEREO_UC:
                    if (newFwVersion.CompareTo(new Version(2, 8, 0)) < 0)
                    {
                        return false;
                    }
                    break;
                case STAPLES_ENGAGE_75_HID:
                case STAPLES_ENGAGE_75_STEREO:
                case STAPLES_ENGAGE_75_STEREO_MS:
                case STAPLES_ENGAGE_75_MONO:
                case STAPLES_ENGAGE_75_MONO_MS:
                case STAPLES_ENGAGE_75_CONVERTIBLE:
                case STAPLES_ENGAGE_75_CONVERTIBLE_MS:
                    if (newFwVersion.CompareTo(new Version(3, 2, 2)) < 0)
                    {
                        return false;
                    }
                    break;
            }

            return true;
        }

        /// <summary>
        /// Looks up XML ranges for the device and accepts the version if it falls inside any of
        /// them. With no matching constraints, the version passes only when hwId and cfgId are both
        /// 0.
        /// </summary>
        private bool IsFwVersionAllowed(Version fwVersion, int usbProductId, int? productType, int hwId, int cfgId)
        {
            // normalise build number
            Version newFwVersion;
            if (fwVersion.Build < 0)
            {
                newFwVersion = new Version(fwVersion.Major, fwVersion.Minor, 0);
            }
            else
            {
                newFwVersion = new Version(fwVersion.Major, fwVersion.Minor, fwVersion.Build);
            }

            string hexProductTypeId = null;
            // Formats the id as four uppercase hex digits, so 0x91C becomes "091C"; the XML
            // attribute must match this exact string.
            string hexUsbProductId = $"{usbProductId:X04}";
            IEnumerable<FwConstraint> constraints;
            if (productType.HasValue)
            {
                hexProductTypeId = $"{productType.GetValueOrDefault(0):X04}";
                // The queries are lazy: the XML is scanned and the version strings parsed each
                // time the sequence is counted or iterated below.
                var typeConstraints = constraintsXmlDoc.Descendants("constraint")
                    .Where(constraint => ((string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId)
                                && ((string)constraint.Parent.Attribute("productTypeId") == hexProductTypeId)
                                && ((string)constraint.Attribute("hw_id") == hwId.ToString())
                                && ((string)constraint.Attribute("cfg_id") == cfgId.ToString()))
                    .Select((constraint) => new FwConstraint
                    {
                        MinVersion = new Version(constraint.Element("minFwVersion").Value),
                        MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                    });
                // When no constraint names this product type, the lookup falls back to constraints
                // whose parent has no productTypeId attribute at all; entries for other product
                // types are not used.
                if (typeConstraints == null || typeConstraints.Count() == 0)
                {
                    typeConstraints = constraintsXmlDoc.Descendants("constraint")
                    .Where(constraint => ((string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId)
                                && (constraint.Parent.Attribute("productTypeId") == null)
                                && ((string)constraint.Attribute("hw_id") == hwId.ToString())
                                && ((string)constraint.Attribute("cfg_id") == cfgId.ToString()))
                    .Select((constraint) => new FwConstraint
                    {
                        MinVersion = new Version(constraint.Element("minFwVersion").Value),
                        MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                    });
                }
                constraints = typeConstraints;
            }
            else 
            {
                // Without a product type, the productTypeId attribute is not compared, so
                // constraints for every product type under this USB id apply.
                constraints = constraintsXmlDoc.Descendants("constraint")
                .Where(constraint => ((string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId)
                            && ((string)constraint.Attribute("hw_id") == hwId.ToString())
                            && ((string)constraint.Attribute("cfg_id") == cfgId.ToString()))
                .Select((constraint) => new FwConstraint
                {
                    MinVersion = new Version(constraint.Element("minFwVersion").Value),
                    MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                });
            }

            if (constraints.Count() > 0)
            {
                foreach (var constraint in constraints)
                {
                    // Both bounds are inclusive: with a range of 1.2.0 to 1.5.0, versions 1.2.0
                    // and 1.5.0 pass and 1.5.1 does not.
                    if (newFwVersion.CompareTo(constraint.MinVersion) >= 0 && newFwVersion.CompareTo(constraint.MaxVersion) <= 0)
                    {
                        return true;
                    }
                }

                // Matching constraints exist, but none of them contains the version.
                return false;
            }
            else if (hwId == 0 && cfgId == 0)
            {
                // No constraint matched, so only a device reporting hw_id 0 and cfg_id 0 is let
                // through.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Holds the parsed min and max bounds of one constraint element.
        /// </summary>
        private class FwConstraint
        {
            public Version MinVersion { get; set; }
            public Version MaxVersion { get; set; }
        }
    }
}
