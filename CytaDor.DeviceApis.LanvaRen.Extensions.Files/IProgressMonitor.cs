/*
 * Exposes a progress callback; DeleteHandle reports deletion progress through it.
 */
namespace CytaDor.DeviceApis.LanvaRen.Extensions.Files
{
	public interface IProgressMonitor
	{
		ProgressEventHandler ProgressHandler { get; set; }
	}
}
