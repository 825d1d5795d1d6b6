using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorTunePackExtensions
{
	public static IEnumerable<FirmwareFile> GetTunePacks(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.TunePack);
	}

	public static IEnumerable<FirmwareFile> GetTunePacks(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetTunePacks().WithTarget(targetId);
	}

	public static IEnumerable<FirmwareFile> GetTunePacks(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		RegionId regionId)
	{
		return buildVector.GetTunePacks(regionId).WithTarget(targetId);
	}

	public static IEnumerable<FirmwareFile> GetTunePacks(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		RegionId regionId)
	{
		return buildVector.GetTunePacks(targetId, regionId).WithSubtarget(subtargetId);
	}

	public static IEnumerable<FirmwareFile> GetTunePacks(this FirmwareBuildVector buildVector, RegionId regionId)
	{
		return buildVector.GetTunePacks().WithRegion(regionId);
	}

	public static IEnumerable<FirmwareFile> GetTunePacks(this FirmwareBuildVector buildVector, LanguageId languageId)
	{
		return buildVector.GetTunePacks().WithLanguage(languageId);
	}

	public static bool HasTunePack(this FirmwareBuildVector buildVector, RegionId regionId)
	{
		return buildVector.GetTunePacks(regionId).Any();
	}

	public static bool HasTunePack(this FirmwareBuildVector buildVector, LanguageId languageId)
	{
		return buildVector.GetTunePacks(languageId).Any();
	}

	public static bool HasTunePacksWithRegion(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetTunePacks().WithRegionSet().Any();
	}

	public static FirmwareFile? FindTunePack(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		RegionId regionId)
	{
		return buildVector.GetTunePacks(targetId, subtargetId, regionId).FirstOrDefault();
	}

	public static FirmwareFile? FindTunePack(this FirmwareBuildVector buildVector, TargetID targetId, RegionId regionId)
	{
		return buildVector.GetTunePacks(targetId).WithRegion(regionId).FirstOrDefault();
	}
}
