/*
 * Immutable description of one file in a build vector, copied from a FirmwareFileInfo by the
 * internal constructor, so only this assembly can create instances.
 */
using CytaDor.DeviceApis.UsbDeviceInformation;

namespace CytaDor.DeviceApis.FwBuildVectorReader;

public class FirmwareFile
{
	public ContentID ContentId { get; }

	public Target Target { get; }

	public Subtarget Subtarget { get; }

	public FirmwareVersion? Version { get; }

	public string Filename { get; }

	public int? Partition { get; }

	public RegionId? RegionId { get; }

	public Language? Language { get; }

	public int? TargetGnpAddress { get; }

	public int? SitelHidFwuTargetId { get; }

	public int? UpdateOrder { get; }

	internal FirmwareFile(FirmwareFileInfo fileInfo)
	{
		ContentId = fileInfo.ContentId;
		// Target and Subtarget are always created, each pairing an ID with its name.
		Target = new Target(fileInfo.TargetId, fileInfo.TargetName);
		Subtarget = new Subtarget(fileInfo.SubtargetId, fileInfo.SubtargetName);
		Version = fileInfo.Version;
		Filename = fileInfo.Filename;
		Partition = fileInfo.Partition;
		// Optional fields stay null when absent; a Language is built only when a language ID
		// exists, pairing it with LanguageName.
		RegionId = (fileInfo.RegionId.HasValue ? new RegionId(fileInfo.RegionId.Value) : null);
		if (fileInfo.LanguageId.HasValue)
		{
			Language = new Language(new LanguageId(fileInfo.LanguageId.Value), fileInfo.LanguageName);
		}
		TargetGnpAddress = fileInfo.TargetGnpAddress;
		SitelHidFwuTargetId = fileInfo.SitelHidFwuTargetId;
		UpdateOrder = fileInfo.UpdateOrder;
	}
}
