/*
 * Turns the file elements of info.xml into FirmwareFile objects whose file names are joined to the
 * unpack folder. ParseFiles walks the nodes and keeps each result of ParseFileInfo that is not
 * null. ParseFileInfo collects child elements into locals, checks the required ones and fills a
 * FirmwareFileInfo. Its target, content and subtarget switches run in that order, and each may
 * overwrite the display name set before it, so the last match wins. An entry left with no display
 * name is traced and dropped, while missing required elements or malformed numbers throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FwBuildVectorReader
{
    internal class FirmwareFileReader
    {
        #region functions

        /// <summary>
        /// An exception from one malformed entry propagates and stops the whole list; entries
        /// rejected with null are skipped with only a trace line.
        /// </summary>
        public static IReadOnlyList<FirmwareFile> ParseFiles(XmlNodeList fileNodes, string basePath)
        {
            var parsed = new List<FirmwareFile>();
            foreach (XmlNode node in fileNodes)
            {
                var file = ParseFileInfo(node, basePath);
                if (file != null)
                {
                    parsed.Add(file);
                }
            }

            return parsed.AsReadOnly();
        }

        #endregion

        #region private functions

        /// <summary>
        /// Returns null when no display name could be chosen, and throws XmlException when content,
        /// target or version is missing.
        /// </summary>
        private static FirmwareFile ParseFileInfo(XmlNode firmwareFileNode, string unpackFolderPath)
        {
            string content = null;
            string target = null;
            // Defaults to the empty string, which the subtarget switch treats as no subtarget and
            // which is stored as SubtargetName as it is.
            string subTarget = string.Empty;
            string version = null;
            // -1 marks an absent numeric element, so a -1 written in the XML reads the same as no
            // element at all.
            int regionId = -1;
            int partition = -1;
            int gnpAddress = -1;
            int sitelHidTargetId = -1;
            int updateOrder = -1;
            int languageId = -1;
            string languageName = null;

            // The indexer gives null for a missing name attribute, so such an entry throws here
            // before any child is read.
            string fileName = Path.Combine(unpackFolderPath, firmwareFileNode.Attributes["name"].Value);
            // Unknown child elements are ignored; when an element repeats, the last one wins.
            foreach (XmlNode fileInfoNode in firmwareFileNode.ChildNodes)
            {
                switch (fileInfoNode.Name)
                {
                    case "content":
                        content = fileInfoNode.InnerText;
                        break;
                    case "target":
                        target = fileInfoNode.InnerText;
                        break;
                    case "subtarget":
                        subTarget = fileInfoNode.InnerText;
                        break;
                    case "version":
                        version = fileInfoNode.InnerText;
                        break;
                    case "regionId":
                        // int.Parse throws FormatException, not XmlException, for text that is not
                        // a number.
                        regionId = int.Parse(fileInfoNode.InnerText);
                        break;
                    case "partition":
                        partition = int.Parse(fileInfoNode.InnerText);
                        break;
                    case "gnpAddress":
                        gnpAddress = int.Parse(fileInfoNode.InnerText);
                        break;
                    case "sitelHidTargetId":
                        sitelHidTargetId = int.Parse(fileInfoNode.InnerText);
                        break;
                    case "updateOrder":
                        updateOrder = int.Parse(fileInfoNode.InnerText);
                        break;
                    case "language":
                        // The first two characters of the id are skipped and the rest is read as
                        // hex, so "0x0409" gives 0x409, that is 1033. A failed TryParse sets
                        // languageId to 0, not -1, so the entry still gets language id 0.
                        int.TryParse(fileInfoNode.Attributes["id"].Value.Substring(2), NumberStyles.HexNumber, null, out languageId);
                        languageName = fileInfoNode.InnerText;
                        break;
                }
            }

            if (content == null || target == null || version == null)
            {
                throw new XmlException("Missing file info in info.xml");
            }

            // Version needs at least major and minor parts: "1.2" and "1.2.3" parse, but "1"
            // throws ArgumentException.
            var parsedVersion = new Version(version);
            // TargetName starts null and must be set by a switch below or the entry is dropped;
            // SubtargetId stays Unspecified for an empty or unknown subtarget.
            var data = new FirmwareFileInfo
            {
                Version = FirmwareVersion.From(parsedVersion),
                Filename = fileName,
                TargetName = null,
                SubtargetId = SubtargetID.Unspecified,
                SubtargetName = subTarget,
                LanguageName = languageName
            };
            if (gnpAddress != -1)
            {
                data.TargetGnpAddress = gnpAddress;
            }

            if (regionId != -1)
            {
                data.RegionId = regionId;
            }

            if (languageId != -1)
            {
                data.LanguageId = languageId;
            }

            if (sitelHidTargetId != -1)
            {
                data.SitelHidFwuTargetId = sitelHidTargetId;
            }

            if (updateOrder != -1)
            {
                data.UpdateOrder = updateOrder;
            }

            if (partition != -1)
            {
                data.Partition = partition;
            }

            // An unknown target leaves TargetId at its default, Base, and sets no name, so the
            // entry survives only if the content or subtarget switch names it.
            switch (target)
            {
                case "base":
                    data.TargetId = TargetID.Base;
                    data.TargetName = "base firmware";
                    break;
                case "headset":
                    data.TargetId = TargetID.Headset;
                    data.TargetName = "headset firmware";
                    break;
                case "dongle":
                    data.TargetId = TargetID.Dongle;
                    data.TargetName = "dongle firmware";
                    break;
                default:
                    Trace.WriteLine("BuildVectorReader: Unknown target name: " + target);
                    break;
            }

            // An unknown content leaves ContentId at its default, Firmware. For firmware content
            // the name from the target switch stays, so target base keeps "base firmware".
            switch (content)
            {
                case "firmware":
                    data.ContentId = ContentID.Firmware;
                    break;
                case "graphics":
                case "monographics":
                    data.ContentId = ContentID.Graphics;
                    data.TargetName = "graphics";
                    break;
                case "langpack":
                case "monolangpack":
                    data.ContentId = ContentID.LanguagePack;
                    data.TargetName = "language pack";
                    break;
                case "tunepack":
                    data.ContentId = ContentID.TunePack;
                    if (target.Equals("base"))
                    {
                        data.TargetName = "base tune pack";
                    }
                    else if (target.Equals("headset"))
                    {
                        data.TargetName = "headset tune pack";
                    }
                    else
                    {
                        data.TargetName = "tune pack";
                    }

                    break;
                case "ps_keys":
                    data.ContentId = ContentID.PsKeys;
                    // For any target other than base or headset, the name from the target switch
                    // stays, such as "dongle firmware".
                    if (target.Equals("base"))
                    {
                        data.TargetName = "base PS keys";
                    }
                    else if (target.Equals("headset"))
                    {
                        data.TargetName = "headset PS keys";
                    }

                    break;
                case "bootloaderloader":
                    data.ContentId = ContentID.BootloaderLoader;
                    data.TargetName = "bootloader loader";
                    break;
                case "bootloader":
                    data.ContentId = ContentID.Bootloader;
                    data.TargetName = "bootloader";
                    break;
                default:
                    Trace.WriteLine("BuildVectorReader: Unknown file content type: " + content);
                    break;
            }

            // Runs last, so its names override the earlier ones: target base, content firmware and
            // subtarget mmi give "MMI processor firmware".
            switch (subTarget)
            {
                case "dect":
                    data.SubtargetId = SubtargetID.DectProcessor;
                    break;
                case "mmi":
                    data.SubtargetId = SubtargetID.MmiProcessor;
                    data.TargetName = "MMI processor firmware";
                    break;
                case "usb":
                    data.SubtargetId = SubtargetID.UsbController;
                    data.TargetName = "USB controller firmware";
                    break;
                case "arm":
                    data.SubtargetId = SubtargetID.ArmInternalFlash;
                    break;
                case "arm-ext":
                    data.SubtargetId = SubtargetID.ArmExternalFlash;
                    break;
                case "bluecore":
                    data.SubtargetId = SubtargetID.Bluecore;
                    // Relies on the content switch having run first: PS keys keep "base PS keys"
                    // or "headset PS keys", while other content is renamed.
                    if (data.ContentId != ContentID.PsKeys)
                    {
                        data.TargetName = "base Bluetooth firmware";
                    }

                    break;
                case "headset":
                    data.SubtargetId = SubtargetID.Headset;
                    break;
                case "":
                    break;
                default:
                    Trace.WriteLine("BuildVectorReader: Unknown subtarget: " + subTarget);
                    break;
            }

            // Reached, for example, with an unknown target, firmware content and a subtarget that
            // sets no name.
            if (data.TargetName == null)
            {
                Trace.WriteLine("BuildVectorReader: Undefined target name");
                return null;
            }

            return new FirmwareFile(data);
        }

        #endregion
    }
}
