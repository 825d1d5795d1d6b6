/*
 * Reads and writes the IntelligentCallTransfer flag as a setting element in an XML file. Reading
 * uses the given file if it exists, and otherwise default.xml next to the executing assembly. A
 * missing element or value attribute reads as false. Writing replaces the whole file with a new
 * document that holds only this setting, in the form that reading expects.
 */
using System;
using System.Xml;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Logging;

namespace LyncIntegration.Integration
{
    class SettingsPersistenceHelper
    {
        const string rootNodeName = "settings";
        const string settingNodeName = "setting";
        const string intelligentCallTransferName = "IntelligentCallTransfer";
        const bool intelligentCallTransferDefaultFallbackValue = false;

        public static bool GetIntelligentCallTransfer(string settingsFile)
        {
            Logger.Write("Entering SettingsPersistenceHelper.GetIntelligentCallTransfer");

            // Only existence is checked: if the file exists but is malformed, Load throws and the
            // default file is not tried.
            if (File.Exists(settingsFile))
            {
                Logger.Write(String.Format("SettingsPersistenceHelper.GetIntelligentCallTransfer found a settings file: {0}", settingsFile));
                return ReadValueFromFile(settingsFile);
            }

            // Load the default file
            String defaultSettingsFile = GetAssemblyDirectory() + @"\default.xml";
            Logger.Write(String.Format("SettingsPersistenceHelper.GetIntelligentCallTransfer using the default file: {0}", defaultSettingsFile));

            // If default.xml is missing too, Load throws and the exception reaches the caller.
            return ReadValueFromFile(defaultSettingsFile);
        }

        public static void SetIntelligentCallTransfer(string settingsFile, bool value)
        {
            Logger.Write("Entering SettingsPersistenceHelper.SetIntelligentCallTransfer");

            WriteValueToFile(settingsFile, value);
        }

        private static string GetAssemblyDirectory()
        {
            // CodeBase is a file URI, and its path is unescaped so that, for example, %20 becomes
            // a space before the directory is taken.
            UriBuilder uriBuilder = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uriBuilder.Path));
        }

        private static bool ReadValueFromFile(string settingsFile)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities named in the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(settingsFile);

            // Matches the first setting element with id IntelligentCallTransfer anywhere in the
            // document, not only under the settings root.
            XmlNode settingNode = doc.SelectSingleNode(String.Format("//{0}[@id='{1}']", settingNodeName, intelligentCallTransferName));

            if (settingNode == null) return false;
            if (settingNode.Attributes == null) return false;

            string value = settingNode.Attributes["value"]?.Value;
            if (value == null) return false;

            // The match on "true" ignores case, so "True" or "TRUE" give true, while "1" or "yes"
            // give false.
            return value.ToLower() == bool.TrueString.ToLower();
        }

        private static void WriteValueToFile(string settingsFile, bool value)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);

            XmlElement root = doc.DocumentElement;
            // DocumentElement is still null here, so the declaration becomes the first node.
            doc.InsertBefore(xmldecl, root);

            XmlElement rootNode = doc.CreateElement(String.Empty, rootNodeName, String.Empty);
            doc.AppendChild(rootNode);

            XmlElement settingNode = doc.CreateElement(settingNodeName);
            rootNode.AppendChild(settingNode);

            // Create the id attribute and add it to the setting node
            XmlAttribute settingNodeIdAttribute = doc.CreateAttribute("id");
            settingNodeIdAttribute.Value = intelligentCallTransferName;
            settingNode.Attributes.Append(settingNodeIdAttribute);

            // Create the value attribute and add it to the setting node
            XmlAttribute settingNodeValueAttribute = doc.CreateAttribute("value");
            // Written as lowercase "true" or "false", which ReadValueFromFile accepts.
            settingNodeValueAttribute.Value = value ? bool.TrueString.ToLower() : bool.FalseString.ToLower();
            settingNode.Attributes.Append(settingNodeValueAttribute);

            doc.Save(settingsFile);
        }
    }
}
