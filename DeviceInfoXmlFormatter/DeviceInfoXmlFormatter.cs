/*
 * Turns a firmware update info object, meaning a version plus a list of device configurations,
 * into indented XML text for the device info format. XmlHelper serializes it with XmlSerializer,
 * and the Xml attributes and ShouldSerialize methods on the model classes decide which names and
 * members appear. AdjustXmlToMatchDeviceInfo then parses that text and rewrites it in three
 * passes: USB ids become hex, productTypeId is reformatted, and boolean text is capitalised. The
 * configuration class also carries JSON property names, and its XmlIgnore members are left out of
 * the XML.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.Json.Serialization;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace DeviceInfoXmlFormatter
{
    public static class DeviceInfoXmlFormatter
    {
        public static string SerializeToXml(FenlarioDeviceFirmwareUpdateInfo firmwareUpdateInfo)
        {
            if (firmwareUpdateInfo == null)
            {
                throw new ArgumentNullException(nameof(firmwareUpdateInfo));
            }

            // No BOM, no declaration and one shared declaration per namespace keep the raw text
            // easy to parse and trim.
            var settings = new XmlWriterSettings()
            {
                Indent = true,
                Encoding = new UTF8Encoding(false),
                OmitXmlDeclaration = true,
                NamespaceHandling = NamespaceHandling.OmitDuplicates
            };

            return AdjustXmlToMatchDeviceInfo(XmlHelper.SerializeXmlUtf8(firmwareUpdateInfo, settings));
        }

        private static string AdjustXmlToMatchDeviceInfo(string xml)
        {
            // The text is parsed so the passes below can edit attributes and element values in
            // place, and XDocument.ToString writes the result back out indented and without an XML
            // declaration.
            var xDoc = XDocument.Parse(xml);

            UsbIdsToHex(xDoc);

            FormatVariantType(xDoc);

            BoolCapitalization(xDoc);

            return xDoc.ToString();
        }

        private static void BoolCapitalization(XDocument xdoc)
        {
            // Descendants covers every element, including the root. XmlSerializer writes bool
            // elements as lowercase "true" or "false", so these exact matches select them, and
            // attributes are never examined.
            var boolElements = xdoc.Descendants().Where(d => d.Value == "false" || d.Value == "true");
            foreach (var be in boolElements)
            {
                // Title casing turns "false" into "False" and "true" into "True".
                be.Value = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(be.Value);
            }
        }

        private static void FormatVariantType(XDocument xdoc)
        {
            // Only device elements with a non-empty productTypeId are reformatted.
            // ShouldSerializeProductTypeId already leaves the attribute out when it is null.
            var variantTypeAttributes = xdoc.Descendants("device").Attributes("productTypeId").Where(a => !string.IsNullOrEmpty(a.Value));
            foreach (var vta in variantTypeAttributes)
            {
                var parts = vta.Value.Split('-');
                // Joins the first two dash-separated parts behind "0x", so "12-AB" becomes
                // "0x12AB". Any parts after the second are dropped, and a value without a dash
                // makes parts[1] throw IndexOutOfRangeException.
                vta.Value = "0x" + parts[0] + parts[1];
            }
        }

        private static void UsbIdsToHex(XDocument xdoc)
        {
            var devices = xdoc.Descendants("device");
            // These four attributes come from the int properties on each device, so the serializer
            // wrote them in decimal.
            var usbIdElements = devices.Attributes("usbVendorId")
                                        .Concat(devices.Attributes("usbProductId"))
                                        .Concat(devices.Attributes("usbDfuVendorId"))
                                        .Concat(devices.Attributes("usbDfuProductId"));

            foreach (var e in usbIdElements)
            {
                // Parses the decimal back and formats it as uppercase hex padded to at least four
                // digits, so 1133 becomes "0x046D".
                e.Value = string.Format("0x{0:X4}", int.Parse(e.Value, CultureInfo.InvariantCulture));
            }
        }
    }

    /// <summary>
    /// Each instance becomes one device element. Attribute-mapped members sit on the element, and
    /// element-mapped members become children.
    /// </summary>
    [XmlRoot("device")]
    public class FirmwareUpdaterConfiguration
    {
        [JsonPropertyName("name")]
        [XmlAttribute("name")]
        public string Name { get; set; }

        [JsonPropertyName("vendorId")]
        [XmlAttribute("usbVendorId")]
        public int VendorId { get; set; }

        [JsonPropertyName("productId")]
        [XmlAttribute("usbProductId")]
        public int ProductId { get; set; }

        [JsonPropertyName("dfuVendorId")]
        [XmlAttribute("usbDfuVendorId")]
        public int DfuVendorId { get; set; }

        [JsonPropertyName("dfuProductId")]
        [XmlAttribute("usbDfuProductId")]
        public int DfuProductId { get; set; }

        [JsonPropertyName("productTypeId")]
        [XmlAttribute("productTypeId")]
        public string ProductTypeId { get; set; }

        /// <summary>
        /// XmlSerializer calls ShouldSerialize plus a property name to decide whether to write that
        /// property, so productTypeId is written only when set.
        /// </summary>
        public bool ShouldSerializeProductTypeId()
        {
            return ProductTypeId != null;
        }

        [JsonPropertyName("minimumFirmwareUpdaterAppVersionWindows")]
        [XmlAttribute("minFWUAppVersionWindows")]
        public string MinimumFirmwareUpdaterAppVersionWindows { get; set; }

        [JsonPropertyName("minimumFirmwareUpdaterAppVersionMac")]
        [XmlAttribute("minFWUAppVersionMac")]
        public string MinimumFirmwareUpdaterAppVersionMac { get; set; }

        [JsonPropertyName("minimumFirmwareUpdaterAppVersionLinux")]
        [XmlAttribute("minFWUAppVersionLinux")]
        public string MinimumFirmwareUpdaterAppVersionLinux { get; set; }

        [JsonPropertyName("primaryGnpAddress")]
        [XmlElement("primaryGnpAddress")]
        public int PrimaryGnpAddress { get; set; }

        [JsonPropertyName("firmwareUpdateProtocolId")]
        [XmlElement("fwUpdateProtocolId")]
        public int FirmwareUpdateProtocolId { get; set; }

        [JsonPropertyName("alternativeFirmwareUpdateProtocolIds")]
        [XmlArray("alternativeFwUpdateProtocolIds")]
        [XmlArrayItem(typeof(int), ElementName = "fwUpdateProtocolId")]
        public System.Collections.Generic.List<int> AlternativeFirmwareUpdateProtocolIds { get; set; }

        /// <summary>
        /// The alternativeFwUpdateProtocolIds wrapper is written only when the list is non-null and
        /// holds at least one id.
        /// </summary>
        public bool ShouldSerializeAlternativeFirmwareUpdateProtocolIds()
        {
            return AlternativeFirmwareUpdateProtocolIds?.Any() == true;
        }

        [JsonPropertyName("firmwareUpdateCommandType")]
        [XmlElement("fwUpdateModeCommandType")]
        public string FirmwareUpdateCommandType { get; set; }

        [JsonPropertyName("requiresLanguagePackRegion")]
        [XmlElement("requiresLanguagePackRegion")]
        public bool RequiresLanguagePackRegion { get; set; }

        [JsonPropertyName("requiresTunePackRegion")]
        [XmlElement("requiresTunePackRegion")]
        public bool RequiresTunePackRegion { get; set; }

        /// <summary>
        /// The element is written only when the value is true, so false shows up as an absent
        /// element rather than "False".
        /// </summary>
        public bool ShouldSerializeRequiresTunePackRegion()
        {
            return RequiresTunePackRegion;
        }

        [JsonPropertyName("requiresLanguagePackSelection")]
        [XmlElement("requiresLanguageSelection")]
        public bool RequiresLanguagePackSelection { get; set; }

        [JsonPropertyName("hasSecondaryGnpAddress")]
        [XmlElement("hasGnpAddress2")]
        public bool HasSecondaryGnpAddress { get; set; }

        /// <summary>
        /// Used only for JSON. This and the other XmlIgnore members never appear in the XML.
        /// </summary>
        [JsonPropertyName("hasDFUMode")]
        [XmlIgnore]
        public bool HasDfuMode { get; set; }

        [JsonPropertyName("isOperationalDuringTransfer")]
        [XmlIgnore]
        public bool IsOperationalDuringTransfer { get; set; }

        [JsonPropertyName("usbConnectionRequired")]
        [XmlIgnore]
        public bool UsbConnectionRequired { get; set; }

        [JsonPropertyName("hasDockableHeadset")]
        [XmlElement("hasDockableHeadset")]
        public bool HasDockableHeadset { get; set; }

        [JsonPropertyName("isDongle")]
        [XmlElement("isDongle")]
        public bool IsDongle { get; set; }

        [JsonPropertyName("isSelfPowered")]
        [XmlElement("isSelfPowered")]
        public bool IsSelfPowered { get; set; }

        [JsonPropertyName("mustBePowercycledAfterUpdate")]
        [XmlElement("mustBePowerCycledAfterFwUpdate")]
        public bool MustBePowercycledAfterUpdate { get; set; }

        [JsonPropertyName("mustBeDockedInCradleAfterUpdate")]
        [XmlElement("mustBeDockedInCradleAfterFwUpdate")]
        public bool MustBeDockedInCradleAfterUpdate { get; set; }

        /// <summary>
        /// Like requiresTunePackRegion, this element appears only when the value is true.
        /// </summary>
        public bool ShouldSerializeMustBeDockedInCradleAfterUpdate()
        {
            return MustBeDockedInCradleAfterUpdate;
        }

        [JsonPropertyName("estimatedUpdateDuration")]
        [XmlIgnore]
        public int? EstimatedUpdateDuration { get; set; }
    }

    [XmlRoot("FenlarioDeviceFirmwareUpdateInfo")]
    public class FenlarioDeviceFirmwareUpdateInfo
    {
        [XmlAttribute("Version")]
        public string Version { get; set; }

        /// <summary>
        /// XmlElement without XmlArray writes each configuration as a sibling device element
        /// directly under the root. These are the elements the adjustment passes search for.
        /// </summary>
        [XmlElement("device")]
        public System.Collections.Generic.List<FirmwareUpdaterConfiguration> Configurations { get; set; }
    }

    public static class XmlHelper
    {
        public static string SerializeXmlUtf8<T>(T objectToSerialize, XmlWriterSettings xmlWriterSettings)
        {
            var objectType = typeof(T);

            // Mapping the empty prefix to the empty namespace stops XmlSerializer from adding xsi
            // and xsd declarations to the root.
            XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            XmlSerializer xmlSerializer = new XmlSerializer(objectType);

            using (var ms = new System.IO.MemoryStream())
            using (XmlWriter writer = XmlWriter.Create(ms, xmlWriterSettings))
            {
                xmlSerializer.Serialize(writer, objectToSerialize, ns);
                ms.Position = 0;

                // The writer's UTF-8 encoding emits no BOM, so the decoded string starts at the
                // first element, and Trim removes any surrounding whitespace before
                // XDocument.Parse.
                return Encoding.UTF8.GetString(ms.ToArray()).Trim();
            }
        }
    }
}
