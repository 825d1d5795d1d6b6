/*
 * Selects the build vector's bootloader-loader entries via GetFiles; the second overload narrows
 * that lazy sequence with WithTarget, so nothing is evaluated until the result is enumerated.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorBootloaderLoaderExtensions
{
	public static IEnumerable<FirmwareFile> GetBootloaderLoaders(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.BootloaderLoader);
	}

	public static IEnumerable<FirmwareFile> GetBootloaderLoaders(this FirmwareBuildVector buildVector, TargetID targetId)
	{
		return buildVector.GetBootloaderLoaders().WithTarget(targetId);
	}
}
