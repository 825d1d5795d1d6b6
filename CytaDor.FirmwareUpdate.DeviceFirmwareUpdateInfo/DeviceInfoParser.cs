/*
 * Reads device info XML files into a device repository. Several paths are each loaded and parsed,
 * then folded left to right with the unfiltered MergeWith, so a device from an earlier file takes
 * precedence over a matching one from a later file. Every child of the root element becomes a
 * Device, with XmlExtensions turning attributes and elements into typed values and throwing
 * DeviceInfoFormatException on anything missing or malformed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CytaDor.DeviceApis.DeviceAbstractions;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    public class DeviceInfoParser : IDeviceInfoParser
    {
        public IDeviceFwuInfoRepository LoadFrom(params string[] deviceInfoPaths)
        {
            // Aggregate has no seed: a single path returns its repository as is, and an empty
            // array throws.
            return deviceInfoPaths.Select(LoadFrom).Aggregate((total, current) => total.MergeWith(current));
        }

        public IDeviceFwuInfoRepository LoadFrom(string deviceInfoPath)
        {
            // The early check raises this module's own exception for a missing file; a file
            // removed after the check still fails in ReadAllText.
            if (!File.Exists(deviceInfoPath))
            {
                throw new DeviceInfoNotFoundException(deviceInfoPath);
            }

            var xml = File.ReadAllText(deviceInfoPath);
            return Parse(xml);
        }

        public IDeviceFwuInfoRepository Parse(string deviceInfoXml)
        {
            try
            {
                // Any direct child of the root counts as a device, whatever its name. ToArray in
                // the collection constructor runs ParseDevice inside this try, but only
                // XmlException is converted; format errors from the helpers pass through
                // unchanged.
                return new DeviceFwuInfoCollection(XDocument.Parse(deviceInfoXml).Root.Elements().Select(ParseDevice));
            }
            catch (XmlException ex)
            {
                throw DeviceInfoFormatException.InvalidXml(ex);
            }
        }

        private Device ParseDevice(XElement device)
        {
            // Hex IDs need a 0x prefix; a missing product type becomes None and missing
            // alternative protocols become an empty list.
            var parsedDevice = new Device(
                              device.RequiredAttribute("name").Value,
                              new VendorId(device.RequiredAttribute("usbVendorId").AsHex()),
                              new ProductId(device.RequiredAttribute("usbProductId").AsHex()),
                              new VendorId(device.RequiredAttribute("usbDfuVendorId").AsHex()),
                              new ProductId(device.RequiredAttribute("usbDfuProductId").AsHex()),
                              ParseProductTypeId(device.Attribute("productTypeId")),
                              device.RequiredElement("primaryGnpAddress").AsInt(),
                              UpdateProtocol.Parse(device.RequiredElement("fwUpdateProtocolId").AsInt()),
                              ParseAlternativeProtocols(device.Element("alternativeFwUpdateProtocolIds"), "fwUpdateProtocolId"),
                              UpdateModeCommandType.Parse(device.RequiredElement("fwUpdateModeCommandType").Value))
            {
                // A missing flag element reads as false.
                RequiresLanguagePackRegion = device.Element("requiresLanguagePackRegion").AsBool(),
                RequiresTunePackRegion = device.Element("requiresTunePackRegion").AsBool(),
                RequiresLanguageSelection = device.Element("requiresLanguageSelection").AsBool(),
                HasGnpAddress2 = device.Element("hasGnpAddress2").AsBool(),
                HasDockableHeadset = device.Element("hasDockableHeadset").AsBool(),
                IsDongle = device.Element("isDongle").AsBool(),
                IsSelfPowered = device.Element("isSelfPowered").AsBool(),
                MustBePowerCycledAfterFwUpdate = device.Element("mustBePowerCycledAfterFwUpdate").AsBool(),
                MustBeDockedInCradleAfterFwUpdate = device.Element("mustBeDockedInCradleAfterFwUpdate").AsBool(),
                MinFwuAppVersion = device.Attribute("minFWUAppVersionWindows")?.AsVersion()
            };
            return parsedDevice;
        }

        /// <summary>
        /// An absent attribute gives None, the wildcard DeviceFwuInfoCollection uses when matching
        /// devices.
        /// </summary>
        private static ProductTypeId ParseProductTypeId(XAttribute attribute)
        {
            if (attribute != null)
            {
                return new ProductTypeId(attribute.AsHex());
            }

            return ProductTypeId.None;
        }

        /// <summary>
        /// Only children named elementName count, and others are ignored; the query stays lazy
        /// until Device copies it to an array.
        /// </summary>
        private static IEnumerable<UpdateProtocol> ParseAlternativeProtocols(XElement element, string elementName)
        {
            if (element != null)
            {
                return element.Elements(elementName).Select(p => UpdateProtocol.Parse(p.AsInt()));
            }
            return new List<UpdateProtocol>();
        }
    }
}
