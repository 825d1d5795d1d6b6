/*
 * Turns a firmware ZIP package into a FirmwareBuildVector. Load first extracts only info.xml and
 * keeps the result if it contains a files/self element; otherwise it empties the folder, extracts
 * the whole archive and parses again. Parsing reads the buildVector root attributes and child
 * elements with XPath, builds FirmwareFile entries through FirmwareFileReader, links region
 * entries to those files, and then checks that every listed file exists on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorReader
{
	/// <summary>
	/// Default unpack folder shared by every Load call without a folder argument; each load deletes
	/// and recreates it, which also removes the files of a vector loaded earlier into it.
	/// </summary>
	private static readonly string TempFolder = Path.Combine(Path.GetTempPath(), "FenlarioTempFiles");

	private static readonly string InfoXml = "info.xml";

	public static FirmwareBuildVector Load(string zipFilename)
	{
		return Load(zipFilename, TempFolder);
	}

	public static FirmwareBuildVector Load(string zipFilename, string unpackFolderPath)
	{
		if (!TryLoadSelfBuildVector(zipFilename, unpackFolderPath, out var buildVector))
		{
			// Full extraction runs when the info-only attempt failed for any reason or the vector
			// is not a self vector.
			buildVector = Load(zipFilename, unpackFolderPath, onlyExtractInfoXml: false);
		}
		return buildVector;
	}

	private static bool TryLoadSelfBuildVector(string zipFilename, string unpackFolderPath, out FirmwareBuildVector? buildVector)
	{
		buildVector = null;
		try
		{
			// Only info.xml is on disk in this mode, so validation passes only when every listed
			// Filename already exists; otherwise the exception lands in the empty catch and false
			// is returned.
			buildVector = Load(zipFilename, unpackFolderPath, onlyExtractInfoXml: true);
			if (buildVector != null && buildVector!.SelfVector)
			{
				return true;
			}
			// A non-self result has its folder removed; the full load recreates the folder anyway.
			buildVector?.Delete();
			buildVector = null;
		}
		catch (Exception)
		{
		}
		return false;
	}

	private static FirmwareBuildVector Load(string zipFilename, string unpackFolderPath, bool onlyExtractInfoXml)
	{
		if (!File.Exists(zipFilename))
		{
			throw new FileNotFoundException(zipFilename);
		}
		if (unpackFolderPath == null)
		{
			throw new ArgumentNullException("unpackFolderPath");
		}
		if (Directory.Exists(unpackFolderPath))
		{
			FileUtilities.DeleteFolder(unpackFolderPath);
		}
		Directory.CreateDirectory(unpackFolderPath);
		if (onlyExtractInfoXml)
		{
			FileUtilities.UnzipSingleFile(zipFilename, InfoXml, unpackFolderPath);
		}
		else
		{
			FileUtilities.Unzip(zipFilename, unpackFolderPath);
		}
		return FromInfoFile(Path.Combine(unpackFolderPath, InfoXml));
	}

	public static FirmwareBuildVector FromInfoFile(string infoFilename)
	{
		if (!File.Exists(infoFilename))
		{
			throw new XmlException(InfoXml + " not found");
		}
		// This folder is passed to the parser as the base path and becomes the vector's folder,
		// which Delete later removes.
		string basePath = Path.GetDirectoryName(infoFilename);
		try
		{
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load(infoFilename);
			FirmwareBuildVector firmwareBuildVector = ParseInfoFile(xmlDoc, basePath);
			ValidateBuildVector(firmwareBuildVector);
			return firmwareBuildVector;
		}
		catch (Exception ex)
		{
			// Every failure, including a missing firmware file, is rethrown as XmlException
			// carrying only the original message; the inner exception is not attached.
			throw new XmlException("XML exception: " + ex.Message);
		}
	}

	private static void ValidateBuildVector(FirmwareBuildVector buildVector)
	{
		foreach (FirmwareFile firmwareFile in buildVector.FirmwareFiles)
		{
			if (!File.Exists(firmwareFile.Filename))
			{
				throw new FileNotFoundException("File '" + firmwareFile.Filename + "' not found in ZIP archive.");
			}
		}
	}

	public static FirmwareBuildVector ParseInfoFile(XmlDocument xmlDoc, string basePath)
	{
		XmlElement buildVectorNode = xmlDoc.DocumentElement;
		if (buildVectorNode == null || !buildVectorNode.Name.Equals("buildVector"))
		{
			throw new XmlException("<buildVector> root element in " + InfoXml + " not found");
		}
		XmlAttributeCollection attributes = buildVectorNode.Attributes;
		// Files are parsed before the vector is built because GetRegions needs them to link each
		// region to its file.
		IReadOnlyList<FirmwareFile> firmwareFiles = FirmwareFileReader.ParseFiles(xmlDoc.SelectNodes("/buildVector/files/file"), basePath);
		FirmwareBuildVector firmwareBuildVector = new FirmwareBuildVector(basePath)
		{
			SelfVector = GetSelf(xmlDoc),
			ProductName = attributes.GetRequiredAttribute("productName"),
			ReleaseDate = attributes.GetRequiredAttribute("releaseDate"),
			MainVersion = FirmwareVersion.Parse(attributes.GetRequiredAttribute("version")),
			ExtendedVersionInfo = GetExtendedVersionInfo(attributes),
			MaxPreloadCount = GetMaxPreloadCount(xmlDoc),
			TargetUsbProductIds = GetTargetUsbProductIds(xmlDoc),
			MinFirmwareUpdaterVersion = GetMinFirmwareUpdaterVersion(xmlDoc),
			MinFwuAppVersionWindows = GetMinFwuAppVersionWindows(xmlDoc),
			BootloaderUpdateThresholdVersion = GetBootloaderUpdateThresholdVersion(xmlDoc),
			BootloaderLoaderPid = GetBootloaderLoaderPid(xmlDoc),
			FirmwareFiles = firmwareFiles,
			RegionCollections = GetRegions(xmlDoc, firmwareFiles)
		};
		return firmwareBuildVector;
	}

	private static bool GetSelf(XmlDocument xmlDoc)
	{
		XmlNode xmlNode = xmlDoc.SelectSingleNode("/buildVector/files/self");
		return xmlNode != null;
	}

	private static RegionCollectionList GetRegions(XmlDocument xmlDoc, IReadOnlyList<FirmwareFile> firmwareFiles)
	{
		List<RegionCollection> collections = new List<RegionCollection>();
		XmlNodeList xmlRegionsNodeList = xmlDoc.SelectNodes("/buildVector/regions");
		foreach (XmlNode xmlRegionsNode in xmlRegionsNodeList)
		{
			RegionCollection collection = ParseRegions(xmlRegionsNode, firmwareFiles);
			collections.Add(collection);
		}
		return new RegionCollectionList(collections);
	}

	private static Version? GetMinFwuAppVersionWindows(XmlDocument xmlDoc)
	{
		return GetOptionalVersion(xmlDoc, "minFWUAppVersionWindows");
	}

	private static Version? GetMinFirmwareUpdaterVersion(XmlDocument xmlDoc)
	{
		return GetOptionalVersion(xmlDoc, "minFirmwareUpdaterAppVersion");
	}

	private static Version? GetOptionalVersion(XmlDocument xmlDoc, string name)
	{
		XmlNodeList nodes = xmlDoc.SelectNodes("/buildVector/" + name);
		if (nodes != null && nodes.Count == 1)
		{
			// Only exactly one matching element counts; zero or duplicates give null. The text
			// must be a System.Version string such as 1.2.3, or the constructor throws and
			// FromInfoFile rewraps the error.
			return new Version(nodes[0]!.InnerText);
		}
		return null;
	}

	private static IReadOnlyList<ProductId> GetTargetUsbProductIds(XmlDocument xmlDoc)
	{
		XmlNodeList nodes = xmlDoc.SelectNodes("/buildVector/targetUsbPids/usbPid");
		List<ProductId> result = new List<ProductId>();
		foreach (XmlNode node in nodes)
		{
			string pidStr = node.InnerText;
			// The 0x prefix is optional and case-sensitive: 0x1A2B and 1A2B both parse to 6699,
			// while 0X1A2B fails because HexNumber accepts no prefix.
			if (pidStr.StartsWith("0x"))
			{
				pidStr = pidStr.Substring(2);
			}
			int pidValue = int.Parse(pidStr, System.Globalization.NumberStyles.HexNumber);
			result.Add(new ProductId(pidValue));
		}
		return result;
	}

	private static int? GetMaxPreloadCount(XmlDocument xmlDoc)
	{
		XmlNodeList nodes = xmlDoc.SelectNodes("/buildVector/maxPreloadCount");
		if (nodes != null && nodes.Count == 1)
		{
			// Parsed as decimal, unlike the hexadecimal product IDs.
			return int.Parse(nodes[0]!.InnerText);
		}
		return null;
	}

	private static FirmwareVersion? GetBootloaderUpdateThresholdVersion(XmlDocument xmlDoc)
	{
		FirmwareVersion? result = null;
		XmlNodeList socNodesList = xmlDoc.SelectNodes("/buildVector/updateBootloaderIfFwVersionIsBelow");
		if (socNodesList != null && socNodesList.Count == 1)
		{
			result = FirmwareVersion.Parse(socNodesList[0]!.InnerText);
			// Rebuilt from Major, Minor and Patch only, so any further part captured by Parse does
			// not go into the threshold.
			result = new FirmwareVersion(result.Major, result.Minor, result.Patch);
		}
		return result;
	}

	private static int? GetBootloaderLoaderPid(XmlDocument xmlDoc)
	{
		XmlNodeList pidNodeList = xmlDoc.SelectNodes("/buildVector/bootloaderLoaderPid");
		if (pidNodeList != null && pidNodeList.Count == 1)
		{
			string data = pidNodeList[0]!.InnerText;
			if (data.StartsWith("0x"))
			{
				data = data.Substring(2);
			}
			// Same hex rule as the target product IDs: the 0x prefix is optional and the rest is
			// parsed as hexadecimal.
			return int.Parse(data, System.Globalization.NumberStyles.HexNumber);
		}
		return null;
	}

	private static string GetExtendedVersionInfo(XmlAttributeCollection attributes)
	{
		List<string> ls = new List<string>();
		// Parts are added in fixed order and skipped when absent or "0"; valuePack 2, servicePack
		// 0, quickFix 1 give "Value Pack 2, Quick Fix 1", and none at all give an empty string.
		if (attributes.TryGet("valuePack", out var valuePack) && !valuePack.Equals("0"))
		{
			ls.Add("Value Pack " + valuePack);
		}
		if (attributes.TryGet("servicePack", out var servicePack) && !servicePack.Equals("0"))
		{
			ls.Add("Service Pack " + servicePack);
		}
		if (attributes.TryGet("quickFix", out var quickFix) && !quickFix.Equals("0"))
		{
			ls.Add("Quick Fix " + quickFix);
		}
		return string.Join(", ", ls);
	}

	private static RegionCollection ParseRegions(XmlNode regionsNode, IReadOnlyList<FirmwareFile> firmwareFiles)
	{
		RegionCollectionInfo regionCollection = new RegionCollectionInfo
		{
			Regions = new Dictionary<int, RegionInfo>()
		};
		// A missing target attribute means Base; an unrecognized value leaves TargetId unset.
		if (regionsNode.Attributes["target"] != null)
		{
			switch (regionsNode.Attributes["target"].Value)
			{
			case "base":
				regionCollection.TargetId = TargetID.Base;
				break;
			case "headset":
				regionCollection.TargetId = TargetID.Headset;
				break;
			}
		}
		else
		{
			regionCollection.TargetId = TargetID.Base;
		}
		// Same pattern for type: missing means LanguagePack, and an unknown value leaves Type
		// unset.
		if (regionsNode.Attributes["type"] != null)
		{
			switch (regionsNode.Attributes["type"].Value)
			{
			case "langpack":
				regionCollection.Type = RegionCollectionType.LanguagePack;
				break;
			case "tunepack":
				regionCollection.Type = RegionCollectionType.TunePack;
				break;
			}
		}
		else
		{
			regionCollection.Type = RegionCollectionType.LanguagePack;
		}
		XmlNodeList regionNodes = regionsNode.SelectNodes("descendant::region");
		foreach (XmlNode regionNode in regionNodes)
		{
			RegionInfo regionInfo = new RegionInfo
			{
				Languages = new List<Tuple<int, string>>(),
				Id = int.Parse(regionNode.Attributes["id"].Value),
				Name = regionNode.Attributes["name"].Value
			};
			XmlNodeList languageNodes = regionNode.SelectNodes("descendant::language");
			foreach (XmlNode languageNode in languageNodes)
			{
				if (languageNode.Attributes["id"] != null)
				{
					int identifier;
					// Drops the first two characters, assuming a 0x prefix: 0x0409 gives 1033. If
					// parsing fails the language is still added with ID 0, and an ID shorter than
					// two characters makes Substring throw.
					int.TryParse(languageNode.Attributes["id"].Value.Substring(2), System.Globalization.NumberStyles.HexNumber, null, out identifier);
					regionInfo.Languages!.Add(new Tuple<int, string>(identifier, languageNode.InnerText));
				}
			}
			// Links the region to the first file with the same target and region ID, of any
			// content type; null when none matches.
			regionInfo.FileInfo = firmwareFiles.FirstOrDefault((FirmwareFile f) => f.Target.Id == regionCollection.TargetId && f.RegionId?.Value == regionInfo.Id);
			// A repeated region id within one collection makes Dictionary.Add throw.
			regionCollection.Regions.Add(regionInfo.Id, regionInfo);
		}
		return new RegionCollection(regionCollection);
	}
}
