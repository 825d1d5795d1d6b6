/*
 * Converts device info XML nodes to typed values, throwing DeviceInfoFormatException with the node
 * name when content is missing or malformed. The required lookups throw when the node is absent.
 * AsBool and AsVersion accept a null node and return a default, so the parser can read optional
 * nodes directly.
 */
using System;
using System.Globalization;
using System.Xml.Linq;

namespace CytaDor.FirmwareUpdate.DeviceFirmwareUpdateInfo
{
    internal static class XmlExtensions
    {
        public static int AsInt(this XElement element)
        {
            // Uses the current culture and integer style, so surrounding whitespace and a sign are
            // accepted, but hex digits are not.
            if (int.TryParse(element.Value, out var val))
            {
                return val;
            }

            throw new DeviceInfoFormatException($"The content of device element '{element.Name}' must be integer");
        }

        public static XAttribute RequiredAttribute(this XElement element, string attributeName)
        {
            // Only absence throws; an empty value passes through.
            return element.Attribute(attributeName) ?? throw new DeviceInfoFormatException($"Missing required attribute '{attributeName}'");
        }

        public static XElement RequiredElement(this XElement element, string elementName)
        {
            return element.Element(elementName) ?? throw new DeviceInfoFormatException($"Missing required element '{elementName}'");
        }

        public static int AsHex(this XAttribute attribute)
        {
            // The prefix check is case-sensitive, so "0X1A" is rejected.
            if (!attribute.Value.StartsWith("0x"))
            {
                throw new DeviceInfoFormatException($"The content of attribute '{attribute.Name}' must be a hex number with 0x prefix");
            }
            // Example: "0x0B0E" gives 2830. Hex parsing takes no sign, so a value with the top bit
            // set, such as "0xFFFFFFFF", comes back as -1 rather than failing.
            if (int.TryParse(attribute.Value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var val))
            {
                return val;
            }

            throw new DeviceInfoFormatException($"The content of device element '{attribute.Name}' must be a hex number");
        }

        public static bool AsBool(this XElement element)
        {
            // An absent element reads as false, so optional flags need no existence check.
            if (element == null)
            {
                return false;
            }
            
            // Case and surrounding whitespace are ignored, so "True" and " false " parse, while
            // "1" or "yes" throw.
            if (bool.TryParse(element.Value, out var val))
            {
                return val;
            }

            throw new DeviceInfoFormatException(
                $"The content of device element '{element.Name}' must be either true or false");
        }

        public static Version AsVersion(this XAttribute attribute)
        {
            if (attribute == null)
            {
                return null;
            }
            if (Version.TryParse(attribute.Value, out var val))
            {
                return val;
            }

            throw new DeviceInfoFormatException(
                $"The content of device element '{attribute.Name}' must be a string containing the major, minor, build, and revision numbers, where each number is delimited with a period character");
        }
    }
}
