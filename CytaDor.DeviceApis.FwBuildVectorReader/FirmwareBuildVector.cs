/*
 * Holds one parsed build vector: header values from info.xml, the firmware files, region
 * collections and the folder they were unpacked to. Properties are set once through initializers,
 * and Delete removes the unpacked folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public class FirmwareBuildVector
{
	/// <summary>
	/// Unpack folder; set to null by Delete so later calls do nothing.
	/// </summary>
	private string basePath;

	public bool SelfVector { get; init; }

	public FirmwareVersion? MainVersion { get; init; }

	public string? ProductName { get; init; }

	public string? ReleaseDate { get; init; }

	public string? ExtendedVersionInfo { get; init; }

	public Version? MinFirmwareUpdaterVersion { get; init; }

	public Version? MinFwuAppVersionWindows { get; init; }

	public FirmwareVersion? BootloaderUpdateThresholdVersion { get; init; }

	public int? MaxPreloadCount { get; init; }

	public int? BootloaderLoaderPid { get; init; }

	public IReadOnlyList<ProductId> TargetUsbProductIds { get; init; }

	public IReadOnlyList<FirmwareFile> FirmwareFiles { get; init; }

	public RegionCollectionList RegionCollections { get; init; }

	public bool HasLanguageSpecificFirmwareFiles => FirmwareFiles.WithLanguageSet().Any();

	public bool HasRegionSpecificFirmwareFiles => FirmwareFiles.WithRegionSet().Any();

	public FirmwareBuildVector(string basePath)
	{
		this.basePath = basePath;
		// Defaults keep the lists and version text non-null when an initializer leaves them unset.
		TargetUsbProductIds = new List<ProductId>();
		FirmwareFiles = new List<FirmwareFile>();
		RegionCollections = new RegionCollectionList();
		ExtendedVersionInfo = string.Empty;
	}

	public bool IsUsbPidSupported(ProductId pid)
	{
		return TargetUsbProductIds.Contains(pid);
	}

	/// <summary>
	/// Lazy filter over FirmwareFiles; calling it with no IDs yields an empty sequence, and with
	/// several IDs yields files of any of them.
	/// </summary>
	public IEnumerable<FirmwareFile> GetFiles(params ContentID[] contentIDs)
	{
		return FirmwareFiles.Where((FirmwareFile file) => contentIDs.Contains(file.ContentId));
	}

	public void Delete()
	{
		if (basePath != null)
		{
			FileUtilities.DeleteFolder(basePath);
			basePath = null;
		}
	}

	public int NumberOfPartitionsToUpdate()
	{
		return FirmwareFiles.NumberOfPartitionsToUpdate();
	}
}
