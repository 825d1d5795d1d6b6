/*
 * Query helpers for the Firmware content entries of a build vector. Each Get overload builds on
 * the one with fewer parameters, adding WithSubtarget and then WithLanguage to the lazy sequence,
 * and each Find overload takes FirstOrDefault of the matching Get.
 */
using System.Collections.Generic;
using System.Linq;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorFirmwareFileExtensions
{
	public static IEnumerable<FirmwareFile> GetFirmwareFiles(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetFiles(ContentID.Firmware).WithTarget(targetId);
	}

	public static FirmwareFile? FindFirmwareFile(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		// Returns the first match in FirmwareFiles order, or null when no Firmware entry passes
		// the target filter.
		return buildVector.GetFirmwareFiles(targetId).FirstOrDefault();
	}

	public static IEnumerable<FirmwareFile> GetFirmwareFiles(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId)
	{
		return buildVector.GetFirmwareFiles(targetId).WithSubtarget(subtargetId);
	}

	public static FirmwareFile? FindFirmwareFile(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId)
	{
		return buildVector.GetFirmwareFiles(targetId, subtargetId).FirstOrDefault();
	}

	public static IEnumerable<FirmwareFile> GetFirmwareFiles(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		LanguageId languageId)
	{
		return buildVector.GetFirmwareFiles(targetId, subtargetId).WithLanguage(languageId);
	}

	public static FirmwareFile? FindFirmwareFile(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId,
		LanguageId languageId)
	{
		return buildVector.GetFirmwareFiles(targetId, subtargetId, languageId).FirstOrDefault();
	}

	public static FirmwareFile? FindFirmwareFile(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		LanguageId languageId)
	{
		// Skips the subtarget step, so the first file of any subtarget that passes WithTarget and
		// WithLanguage is returned.
		return buildVector.GetFirmwareFiles(targetId).WithLanguage(languageId).FirstOrDefault();
	}
}
