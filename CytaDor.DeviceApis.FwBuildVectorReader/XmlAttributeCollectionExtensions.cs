/*
 * Reads attributes of info.xml nodes by name, either requiring the attribute or reporting whether
 * it is there.
 */
using System.Xml;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    internal static class XmlAttributeCollectionExtensions
    {
        public static string GetRequiredAttribute(this XmlAttributeCollection attributes, string attributeName)
        {
            // A missing attribute raises XmlException naming it, instead of the null that
            // GetNamedItem gives.
            var attribute = attributes.GetNamedItem(attributeName) ?? throw new XmlException("Missing attribute: \"" + attributeName + "\" in info.xml");
            return attribute.Value;
        }

        public static bool TryGet(this XmlAttributeCollection attributes, string attributeName, out string value)
        {
            var attribute = attributes.GetNamedItem(attributeName);
            // A present attribute returns true even when its value is empty.
            if (attribute is object)
            {
                value = attribute.Value;
                return true;
            }

            value = null;
            return false;
        }
    }
}
