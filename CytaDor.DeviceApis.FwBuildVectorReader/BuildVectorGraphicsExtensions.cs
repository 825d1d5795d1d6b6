/*
 * Selects Graphics content entries of a build vector, narrowing step by step: GetFiles, then
 * WithTarget, then WithSubtarget, with each overload reusing the one before it.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorGraphicsExtensions
{
	public static IEnumerable<FirmwareFile> GetGraphics(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.Graphics);
	}

	public static IEnumerable<FirmwareFile> GetGraphics(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetGraphics().WithTarget(targetId);
	}

	public static IEnumerable<FirmwareFile> GetGraphics(
		this FirmwareBuildVector buildVector,
		TargetID targetId,
		SubtargetID subtargetId)
	{
		return buildVector.GetGraphics(targetId).WithSubtarget(subtargetId);
	}
}
