/*
 * Selects PsKeys content entries from a build vector via GetFiles, optionally narrowed with
 * WithTarget; both results are lazy LINQ sequences.
 */
using System.Collections.Generic;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public static class BuildVectorPsKeysExtensions
{
	public static IEnumerable<FirmwareFile> GetPsKeys(this FirmwareBuildVector buildVector)
	{
		return buildVector.GetFiles(ContentID.PsKeys);
	}

	public static IEnumerable<FirmwareFile> GetPsKeys(this FirmwareBuildVector buildVector, TargetID targetID)
	{
		return buildVector.GetPsKeys().WithTarget(targetID);
	}
}
