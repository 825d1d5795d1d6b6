/*
 * Query helpers for the LanguagePack entries of a build vector, layered on GetFiles and the With
 * filters. Get overloads return lazy sequences, Has methods test them with Any, and Find methods
 * take FirstOrDefault, yielding null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorLanguagePackExtensions
{
	public static IEnumerable<FirmwareFile> GetLanguagePacks(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.LanguagePack);
	}

	public static IEnumerable<FirmwareFile> GetLanguagePacks(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetLanguagePacks().WithTarget(targetId);
	}

	public static IEnumerable<FirmwareFile> GetLanguagePacks(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		RegionId regionId)
	{
		return buildVector.GetLanguagePacks(regionId).WithTarget(targetId);
	}

	public static IEnumerable<FirmwareFile> GetLanguagePacks(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		RegionId regionId)
	{
		return buildVector.GetLanguagePacks(targetId, regionId).WithSubtarget(subtargetId);
	}

	public static IEnumerable<FirmwareFile> GetLanguagePacks(this FirmwareBuildVector buildVector, RegionId regionId)
	{
		return buildVector.GetLanguagePacks().WithRegion(regionId);
	}

	public static IEnumerable<FirmwareFile> GetLanguagePacks(this FirmwareBuildVector buildVector, LanguageId languageId)
	{
		return buildVector.GetLanguagePacks().WithLanguage(languageId);
	}

	public static bool HasLanguagePack(this FirmwareBuildVector buildVector, RegionId regionId)
	{
		return buildVector.GetLanguagePacks(regionId).Any();
	}

	public static bool HasLanguagePack(this FirmwareBuildVector buildVector, LanguageId languageId)
	{
		return buildVector.GetLanguagePacks(languageId).Any();
	}

	public static bool HasLanguagePacksWithRegion(this FirmwareBuildVector buildVector)
	{
		// True when at least one language pack passes WithRegionSet; Any stops at the first such
		// pack.
		return buildVector.GetLanguagePacks().WithRegionSet().Any();
	}

	public static FirmwareFile? FindLanguagePack(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		RegionId regionId)
	{
		// Runs the chain GetFiles, WithRegion, WithTarget, then WithSubtarget built by the
		// overloads above, and returns the first survivor or null.
		return buildVector.GetLanguagePacks(targetId, subtargetId, regionId).FirstOrDefault();
	}

	public static FirmwareFile? FindLanguagePack(this FirmwareBuildVector buildVector, TargetID targetId, RegionId regionId)
	{
		// Unlike the overload with a subtarget, this applies the target filter first and then the
		// region filter, with no subtarget step, so a pack for any subtarget can be returned.
		return buildVector.GetLanguagePacks(targetId).WithRegion(regionId).FirstOrDefault();
	}
}
