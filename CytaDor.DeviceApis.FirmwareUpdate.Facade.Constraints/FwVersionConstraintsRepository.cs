/*
 * Answers constraint queries directly from the loaded XML document. Each call searches every
 * constraint element and turns the matching ones into firmware intervals.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Constraints
{
    public class FwVersionConstraintsRepository : IFwVersionConstraintsRepository
    {
        private readonly XDocument constraintsXmlDoc;

        public FwVersionConstraintsRepository(XDocument constraintsXmlDoc)
        {
            this.constraintsXmlDoc = constraintsXmlDoc;
        }

        public IReadOnlyList<FirmwareInterval> GetAllowedFirmwareVersionIntervals(ProductId usbProductId, DeviceType deviceType, FirmwareCompatibilityVersion firmwareCompatibility)
        {
            // Formats the id as four uppercase hex digits, so 255 becomes 00FF. The comparison
            // below is case-sensitive, so the file must use the same form.
            var hexUsbProductId = $"{usbProductId.Value:X04}";
            // A constraint matches when its parent's usbProductId and productTypeId fit and its
            // own hw_id and cfg_id equal the decimal ids. A missing attribute casts to null and
            // never matches. A matching constraint that lacks minFwVersion or maxFwVersion throws.
            return constraintsXmlDoc.Descendants("constraint")
                .Where(constraint => (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId &&
                                     MatchesProductType(constraint.Parent.Attribute("productTypeId"), deviceType) &&
                                     (string)constraint.Attribute("hw_id") == firmwareCompatibility.HardwareVersion.ToString() &&
                                     (string)constraint.Attribute("cfg_id") == firmwareCompatibility.ConfigurationVersion.ToString())
                .Select(constraint =>
                    new FirmwareInterval(
                        FirmwareVersion.Parse(constraint.Element("minFwVersion").Value),
                        FirmwareVersion.Parse(constraint.Element("maxFwVersion").Value)))
                .ToArray();
        }

        /// <summary>
        /// A missing productTypeId attribute, or a device type id of 0, matches any product type.
        /// </summary>
        private static bool MatchesProductType(XAttribute productTypeAttribute, DeviceType deviceType)
        {
            return productTypeAttribute == null || deviceType.ProductTypeId == 0 || 
                productTypeAttribute.Value == $"{deviceType.ProductTypeId:X04}";
        }
    }
}
