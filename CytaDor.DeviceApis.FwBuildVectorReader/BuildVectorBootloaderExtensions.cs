/*
 * Selects a build vector's bootloader entries through GetFiles, either all of them or narrowed
 * further with WithTarget for one target.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorBootloaderExtensions
{
	public static IEnumerable<FirmwareFile> GetBootloaders(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.Bootloader);
	}

	public static IEnumerable<FirmwareFile> GetBootloaders(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetBootloaders().WithTarget(targetId);
	}
}
